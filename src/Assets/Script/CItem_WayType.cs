// Way types, as flags: a way item (CItem_Way.wayTypes) or a vehicle can hold several (same bits as CItem_Way.Type).
[System.Flags]
public enum CItem_WayType : uint {
    Road = 1,
    Rail = 2,
}
