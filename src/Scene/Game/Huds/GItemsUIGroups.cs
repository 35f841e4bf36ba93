using System.Collections.Generic;
using MoonSharp.Interpreter;

[GlobalData]
[MoonSharpUserData]
public static class GItemsUIGroups
{
    public static List<CItemUIGroup> uiGroups = new List<CItemUIGroup>();
    public static CItemUIGroup itemGroupFavorites; // the group that shows the items marked as favorite
}
