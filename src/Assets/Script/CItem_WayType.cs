/// <summary>
/// This is a Flags enum, so a value can combine both kinds: 3 means Road and Rail.
/// </summary>
[System.Flags]
public enum CItem_WayType : uint {
    Road = 1,
    Rail = 2,
}
