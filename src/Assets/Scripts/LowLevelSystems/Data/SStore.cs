using System.Collections.Generic;



#if !DISABLESTEAMWORKS
#endif

using System;
using UnityEngine;
using static GLoc;
using System.Reflection;



#region Store



public class SStore
{
    #region SINGLETON
    static SStore _inst = null;
    public static SStore Inst
    {
        get
        {
            if (_inst == null)
            {
                if (GGame.isPGW)
                    _inst = new SStore_Offline();
                else
                    _inst = new SSteam();
            }
            return _inst;
        }
    }
    #endregion

    protected string _playerId = "000000000_NoStore";

    protected bool _ownsFullGame = false;
    protected bool _ownsDemo = false;
    protected bool _ownsApp = false;

    protected bool _initiliazed = false;

    public virtual bool IsInitialized() => _initiliazed;
    public virtual bool OwnsFullGame() => _ownsFullGame;
    public virtual bool OwnsDemo() => _ownsDemo;
    public virtual bool OwnsApp() => _ownsApp;
    public virtual uint GetAppId() => 0;
    public virtual string GetPlayerId() => "";
    public virtual string PlayerId => _playerId;

    #region Init
    public virtual void Init() { }
    #endregion

    public virtual void OpenDemoWeb() { }

    public virtual LanguageName GetLanguage() => null;

    public virtual void SetAchievement(string name, bool store = true) { }
    float _lastUploadTime;

    bool _isDirty;
    public virtual void SetStat<T>(CStat<T> achievement) where T : struct, IEquatable<T> { _isDirty = true; }
    public virtual void UploadStats() { _lastUploadTime = Time.time; }

    public virtual Dictionary<string, string> GetAllStats(bool achievementsToo) { return null; }

    public virtual void ResetAllStats(bool achievementsToo)
    {
        //Reset Achievements
        System.Reflection.FieldInfo[] fields = typeof(GAchievements).GetFields();

        foreach (FieldInfo field in fields)
        {
            var instance = field.GetValue(null);
            // Vérifier si le champ est de type CAchievement ou CStat<>
            Type itemType = instance.GetType();
            if (achievementsToo)
                if (itemType == typeof(CAchievement) || itemType.IsSubclassOf(typeof(CAchievement)))
                {
                    var node = instance as CAchievement;
                    node.value = false;
                    continue;
                }

            if (itemType.IsGenericType && itemType.GetGenericTypeDefinition() == typeof(CStat<>))
            {
                var nodei64 = instance as CStat<Int64>;
                if (nodei64 != null)
                    nodei64.value = 0;
                var nodeFloat = instance as CStat<Single>;
                if (nodeFloat != null)
                    nodeFloat.value = 0;
                var nodeInt = instance as CStat<int>;
                if (nodeInt != null)
                    nodeInt.value = 0;
            }
        }
    }
    public virtual void FindSubscribedMods(System.Action<List<CMod>> callback) { }
    public virtual void UploadMod(CMod mod, string message) { }
    public virtual void DeleteModOnStore(CMod mod) { }
    public virtual void TryDownloadModsInfos() { }
    #region Mono

    public virtual void Update()
    {
        if (_isDirty && Time.time - _lastUploadTime > 60)
        {
            _isDirty = false;
            UploadStats();
        }
    }
    #endregion
}
#endregion
