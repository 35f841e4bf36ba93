/*
 * Tracks named achievements and numeric stats as typed objects held in static fields of
 * GAchievements, and forwards changes to SStore.Inst. A stat stores a new value and passes the
 * whole object to the store only when the value differs from the last one and
 * GCreativeMode.creativeOn is false. An achievement is a boolean stat that only goes from false to
 * true and reports just its name. Find scans the public fields of GAchievements by reflection to
 * look a stat up by its name string.
 */
using System;
using UnityEngine;

#region Achievements
/// <summary>
/// The struct and IEquatable&lt;T&gt; constraints let SetStat compare with Equals without boxing or
/// null checks; value starts at default(T), so setting 0 or false on a fresh stat sends nothing.
/// </summary>
public class CStat<T> where T : struct, IEquatable<T>
{
    public string name;
    public T value;
    public CStat(string name) { this.name = name; }

    public virtual void SetStat(T value)
    {
        // In creative mode the local value is not updated either, so a later set outside creative
        // mode still compares against the old value.
        if (!value.Equals(this.value) && !GCreativeMode.creativeOn)
        {
            // Assigned before the store call so the store receives the object already holding the
            // new value.
            this.value = value;
            SStore.Inst.SetStat(this);
        }
    }

    /// <summary>
    /// Matches on the name string passed to the constructor, such as "pop", not on the field name
    /// stat_pop; returns null when no field matches.
    /// </summary>
    public static CStat<T> Find(string ach)
    {
        Type type = typeof(GAchievements);

        System.Reflection.FieldInfo[] fields = type.GetFields();

        foreach (var field in fields)
        {
            // GetFields without binding flags returns public fields only, and GetValue(null) works
            // because every field here is static.
            var instance = field.GetValue(null);
            // Vérifier si le champ est de type CStat<T> ou hérite de CStat<T>
            Type itemType = instance.GetType();
            // Only stats with the same T qualify, so CStat<float>.Find never returns the int
            // stat_animals_controlled, while CStat<bool>.Find("ach_recycle") returns achRecycle
            // because CAchievement derives from CStat<bool>.
            if (itemType == typeof(CStat<T>) || itemType.IsSubclassOf(typeof(CStat<T>)))
            {
                var node = instance as CStat<T>;
                if (node.name == ach)
                    return node;
            }
        }
        return null;
    }

}

public class CAchievement : CStat<bool>
{
    public CAchievement(string name) : base(name) { }

    /// <summary>
    /// Once value is true every later call does nothing, so the store hears of each achievement at
    /// most once per run.
    /// </summary>
    public void SetAchievement()
    {
        if (!value && !GCreativeMode.creativeOn)
        {
            value = true;
            SStore.Inst.SetAchievement(name);
        }
    }
};

/// <summary>
/// Each constructor string is the key sent to the store and matched by Find; several of them end in
/// _v2 while their field names do not.
/// </summary>
public static class GAchievements
{
    // Noms des Achievements Normaux
    public static CAchievement achFirstContainer = new CAchievement("ach_first_container");
    public static CAchievement achFirstTruck = new CAchievement("ach_first_truck");
    public static CAchievement achFirstTrain = new CAchievement("ach_first_train");
    public static CAchievement achFirstContainerShip = new CAchievement("ach_first_containerShip");
    public static CAchievement achLiquidWater = new CAchievement("ach_liquid_water");
    public static CAchievement achFirstTree = new CAchievement("ach_first_tree");
    public static CAchievement achEastereggAlienShip = new CAchievement("ach_easteregg_alienShip");
    public static CAchievement achEastereggLibertyStatue = new CAchievement("ach_easteregg_libertyStatue");
    public static CAchievement achEastereggMadCrab = new CAchievement("ach_easteregg_madCrab");
    public static CAchievement achRecycle = new CAchievement("ach_recycle");
    public static CAchievement ach_end_under_100 = new CAchievement("ach_end_under_100_v2");
    public static CAchievement ach_pop_10 = new CAchievement("ach_pop_10_v2");
    public static CAchievement ach_pop_1M = new CAchievement("ach_pop_1M_v2");
    public static CAchievement ach_pop_10M = new CAchievement("ach_pop_10M_v2");
    public static CAchievement ach_temp_one = new CAchievement("ach_temp_one_v2");
    public static CAchievement ach_temp_70 = new CAchievement("ach_temp_70_v2");
    public static CAchievement ach_flooded_pop = new CAchievement("ach_flooded_pop_v2");
    public static CAchievement ach_shield_success = new CAchievement("ach_shield_success");
    public static CAchievement ach_shield_failed = new CAchievement("ach_shield_failed");
    public static CAchievement ach_shield_multifailed = new CAchievement("ach_shield_multifailed");
    public static CAchievement ach_end_very_difficult = new CAchievement("ach_end_very_difficult");
    public static CAchievement animals_controlled = new CAchievement("ach_animals_controlled");

    // Noms des Statistiques
    public static CStat<float> stat_pop = new CStat<float>("pop");
    public static CStat<float> stat_temperature_increase = new CStat<float>("temperature_increase");
    public static CStat<float> stat_flooded_pop = new CStat<float>("flooded_pop");
    public static CStat<float> stat_killed_pop = new CStat<float>("killed_pop");
    public static CStat<int> stat_animals_controlled = new CStat<int>("animals_controlled");
    #endregion
}
