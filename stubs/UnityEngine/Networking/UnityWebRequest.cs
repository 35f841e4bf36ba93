// Stand-in for UnityEngine.Networking UnityWebRequest / UnityWebRequestMultimedia / DownloadHandler(AudioClip) (Unity engine): no network; local files (file:// URLs or plain paths) are read, any other URL answers ConnectionError.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public UnityWebRequest(string url) { this.url = url; }

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => result != Result.InProgress;

        // Done at once: the file is read synchronously.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call on the same request reads the file again here; Unity throws
            // InvalidOperationException when a request is sent more than once.
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
            if (path.Contains("://")) { result = Result.ConnectionError; error = "Cannot connect to destination host"; }
            else if (!File.Exists(path)) { result = Result.ConnectionError; error = "Cannot connect to destination host: file not found: " + path; }
            else { downloadHandler?.Receive(path, File.ReadAllBytes(path)); result = Result.Success; }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }

    public class DownloadHandler
    {
        internal virtual void Receive(string path, byte[] bytes) { }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip _clip;
        // The sound is not decoded: a blank clip named after the file.
        internal override void Receive(string path, byte[] bytes) { base.Receive(path, bytes); _clip = new AudioClip { name = Path.GetFileNameWithoutExtension(path) }; }
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?._clip;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip() };
    }
}
