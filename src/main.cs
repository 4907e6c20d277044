/*
 * Builds a table of fishing catches and stock weights from the game's items, recipes and
 * processing stations, and writes it as a tab-separated file in the config folder after the
 * network scene wakes. On load, the plugin checks that the "fishing.dock" plugin has a supported
 * version and exposes the expected fields and methods, then applies its Harmony patches. The
 * ZNetScene.Awake postfix builds a CatchRegistry. That step indexes item prefabs, keeps catalogued
 * catches, and gathers crafting and station conversions. Rules.FoodChain narrows these to items
 * lying between catches and food, and Rules.FoodWeights weighs them. Export then writes one row
 * per catch and one per weighed item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using ServerSync;
using UnityEngine;

namespace Solrerix.BalancedFisherman;

sealed class CatchRegistry
{
    /// <summary>
    /// Maps prefab name to its item object, compared ordinally; filled by Build from ObjectDB.
    /// </summary>
    internal readonly Dictionary<string, GameObject> Items = new(StringComparer.Ordinal);
    internal readonly List<Catch> Options = new();
    /// <summary>
    /// Stays null until Build assigns it, so Export needs a built registry.
    /// </summary>
    internal Dictionary<string, long> Weights;
    /// <summary>
    /// Maps a shared display-name token to the first prefab seen with it, as a fallback for items
    /// without a drop prefab.
    /// </summary>
    readonly Dictionary<string,string> sharedNames = new(StringComparer.Ordinal);
    /// <summary>
    /// Prefers the drop prefab's name, then the shared-name lookup, and throws if neither resolves.
    /// </summary>
    internal string Name(ItemDrop.ItemData item) =>
        item.m_dropPrefab ? item.m_dropPrefab.name :
        sharedNames.TryGetValue(item.m_shared.m_name, out var name) ? name :
        throw new InvalidOperationException("Unresolved inventory item in fish stock snapshot: " + item.m_shared.m_name);
    /// <summary>
    /// One unit of the input yields the given amount of the output.
    /// </summary>
    static Conversion One(string from,string to,int amount) => new()
    {Output=to,Amount=amount,Inputs=new Dictionary<string,int> {{from,1}}};
    internal static CatchRegistry Build()
    {
        var r = new CatchRegistry();
        foreach (var go in ObjectDB.instance.m_items)
            if (go && go.GetComponent<ItemDrop>() is {} item)
            {
                r.Items[go.name]=go;
                // When several prefabs share a name token, the first one in ObjectDB order is
                // kept.
                if(!r.sharedNames.ContainsKey(item.m_itemData.m_shared.m_name))
                    r.sharedNames[item.m_itemData.m_shared.m_name]=go.name;
            }
        // Options keeps catalog order and skips entries whose prefab is absent or carries a
        // Character component.
        foreach (var entry in Rules.Catalog)
            if (r.Items.TryGetValue(entry.Prefab, out var prefab) &&
                !prefab.GetComponent<Character>()) r.Options.Add(entry);
        // Entries ending in "_RtD" may be missing, but any other absent entry aborts the build.
        foreach (var entry in Rules.Catalog.Where(x=>!x.Prefab.EndsWith("_RtD",StringComparison.Ordinal)))
            if (!r.Options.Contains(entry)) throw new InvalidOperationException("Missing vanilla catch item: "+entry.Prefab);

        var crafting=new List<Conversion>();
        foreach (var recipe in ObjectDB.instance.m_recipes)
        {
            // Skips disabled or incomplete recipes and those yielding nothing.
            if (!recipe || !recipe.m_enabled || !recipe.m_item || recipe.m_amount<=0 || recipe.m_resources==null) continue;
            var product=recipe.m_item.m_itemData.m_shared;
            // Only material and consumable products take part in the food chain.
            if (product.m_itemType!=ItemDrop.ItemData.ItemType.Material && product.m_itemType!=ItemDrop.ItemData.ItemType.Consumable) continue;
            var conversion=new Conversion {Output=recipe.m_item.name,Amount=recipe.m_amount,Any=recipe.m_requireOnlyOneIngredient};
            foreach (var item in recipe.m_resources.Where(q=>q!=null && q.m_resItem && q.m_amount>0))
            {
                var name=item.m_resItem.name;
                // Repeated requirements for the same item are summed; checked makes an int
                // overflow throw instead of wrapping.
                conversion.Inputs[name]=checked((conversion.Inputs.TryGetValue(name,out var old)?old:0)+item.m_amount);
            }
            if(conversion.Inputs.Count>0)crafting.Add(conversion);
        }
        var preparation=new List<Conversion>();
        foreach (var prefab in ZNetScene.instance.m_prefabs)
        {
            if (!prefab) continue;
            // Passing true includes inactive children. Cooking and smelting yield one unit, while
            // fermenting yields m_producedItems and skips entries with none.
            foreach (var station in prefab.GetComponentsInChildren<CookingStation>(true))
                foreach (var item in station.m_conversion)
                    if (item.m_from && item.m_to) preparation.Add(One(item.m_from.name,item.m_to.name,1));
            foreach (var station in prefab.GetComponentsInChildren<Smelter>(true))
                foreach (var item in station.m_conversion)
                    if (item.m_from && item.m_to) preparation.Add(One(item.m_from.name,item.m_to.name,1));
            foreach (var station in prefab.GetComponentsInChildren<Fermenter>(true))
                foreach (var item in station.m_conversion)
                    if (item.m_from && item.m_to && item.m_producedItems>0)
                        preparation.Add(One(item.m_from.name,item.m_to.name,item.m_producedItems));
        }
        // Roots are the usable catches plus raw fish, each later weighing 1.
        var roots=r.Options.Select(o=>o.Prefab).Concat(new[]{"FishRaw"}).ToArray();
        // Eaters are consumables giving any food, stamina or eitr, plus the ocean feast material.
        var eaters=r.Items.Where(p=>{var s=p.Value.GetComponent<ItemDrop>().m_itemData.m_shared;return s.m_itemType==ItemDrop.ItemData.ItemType.Consumable && (s.m_food>0 || s.m_foodStamina>0 || s.m_foodEitr>0);}).Select(p=>p.Key).Concat(new[]{"FeastOceans_Material"});
        var allowed=Rules.FoodChain(roots,eaters,preparation);
        // Only conversions whose output lies on a root-to-eater path are weighed.
        r.Weights=Rules.FoodWeights(roots,crafting.Concat(preparation).Where(c=>allowed.Contains(c.Output)));
        // Fails the build when cooked fish cannot be reached from the roots.
        if(!r.Weights.ContainsKey("FishCooked")) throw new InvalidOperationException("Cooked-fish stock mapping is missing.");
        return r;
    }
    internal void Export(string path)
    {
        var lines=new List<string>{"Kind\tPrefab\tName\tWeight\tBoss requirement\tStock units"};
        // Every catch is a root, so its stock-units column is always 1.
        foreach(var option in Options)lines.Add("catch\t"+option.Prefab+"\t"+Localization.instance.Localize(Items[option.Prefab].GetComponent<ItemDrop>().m_itemData.m_shared.m_name)+"\t"+option.Weight+"\t"+option.Key+"\t"+Weights[option.Prefab]);
        // Stock rows are sorted by prefab name, and the weighed catches appear again here.
        foreach(var item in Weights.OrderBy(x=>x.Key))lines.Add("stock\t"+item.Key+"\t\t\t\t"+item.Value);
        File.WriteAllLines(path,lines);
    }
}
static class Compatibility
{
    const BindingFlags Members=BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic;
    /// <summary>
    /// Accepts only 0.8.5, with revision 0 or left unset.
    /// </summary>
    internal static bool SupportedVersion(Version version)=>version!=null && version.Major==0 && version.Minor==8 && version.Build==5 && version.Revision<=0;
    internal static void RequireApi(Type dock,Type container,Type view,Type gameObject)
    {
        // The checks use reflection, so they compare exact field types and return types, including
        // non-public members; a mismatch throws NotSupportedException.
        Field(dock,"m_targetContainer",container);Field(dock,"m_productionEffect",gameObject);Method(dock,"UpdateFishProduction",typeof(void));
        Field(container,"m_nview",view);Method(container,"Load",typeof(bool));Method(container,"Save",typeof(void));Method(container,"Awake",typeof(void));Method(container,"OnDestroyed",typeof(void));Method(container,"GetHoverText",typeof(string));
    }
    static void Field(Type type,string name,Type expected){var field=type.GetField(name,Members);if(field==null||field.FieldType!=expected)throw new NotSupportedException("Unsupported fishing API field: "+type.Name+"."+name);}
    /// <summary>
    /// Type.EmptyTypes restricts the match to the parameterless overload.
    /// </summary>
    static void Method(Type type,string name,Type expected){var method=type.GetMethod(name,Members,null,Type.EmptyTypes,null);if(method==null||method.ReturnType!=expected)throw new NotSupportedException("Unsupported fishing API method: "+type.Name+"."+name);}
}

sealed record Catch(string Prefab,int Weight,string Key);
sealed class Conversion{internal string Output;internal int Amount;internal bool Any;internal Dictionary<string,int> Inputs=new(StringComparer.Ordinal);}
static class Rules
{
    /// <summary>
    /// Each catch has a relative weight and a boss key. Fish1 has an empty key.
    /// </summary>
    internal static readonly Catch[] Catalog={new("Fish1",100,""),new("Fish2",80,"defeated_eikthyr"),new("Fish5",60,"defeated_gdking"),
        new("Fish3",50,"defeated_bonemass"),new("Fish6",40,"defeated_bonemass"),new("Fish8",30,"defeated_bonemass"),new("Fish4_cave",40,"defeated_bonemass"),
        new("Fish7",40,"defeated_dragon"),new("Fish12",30,"defeated_goblinking"),new("Fish11",20,"defeated_queen"),new("Fish9",10,"defeated_fader"),new("Fish10",10,"defeated_fader")};
    // Items on a path from a root to an eater, each input leading to its output.
    internal static HashSet<string> FoodChain(IEnumerable<string> roots,IEnumerable<string> eaters,IEnumerable<Conversion> conversions)
    {
        // reached grows forward from the roots through outputs, and leading grows backward from
        // the eaters through inputs. The loop repeats until neither set changes.
        HashSet<string> reached=new(roots),leading=new(eaters);
        for(var grown=true;grown;)
        {
            grown=false;
            foreach(var c in conversions)
            {
                if(c.Inputs.Keys.Any(reached.Contains))grown|=reached.Add(c.Output);
                if(leading.Contains(c.Output))foreach(var input in c.Inputs.Keys)grown|=leading.Add(input);
            }
        }
        // For example, FishRaw→FishCooked with FishCooked as an eater leaves both items, while a
        // fish product that feeds no food is dropped.
        reached.IntersectWith(leading);
        return reached;
    }
    // Roots hold 1. Each step, an output still unweighed takes its weighed inputs' holding (their sum, or the
    // cheapest where one is enough) shared among its amount, rounded up; the step's cheapest conversion wins.
    internal static Dictionary<string,long> FoodWeights(IEnumerable<string> roots,IEnumerable<Conversion> conversions)
    {
        // Outputs already weighed are never reweighed, so roots keep 1 and the earliest round
        // decides each item.
        var weights=roots.Distinct().ToDictionary(x=>x,_=>1L,StringComparer.Ordinal);
        for(var found=new Dictionary<string,long>();;found.Clear())
        {
            foreach(var c in conversions.Where(c=>!weights.ContainsKey(c.Output)))
            {
                // Inputs not yet weighed are ignored rather than blocking the conversion.
                var held=c.Inputs.Where(i=>weights.ContainsKey(i.Key)).Select(i=>checked(weights[i.Key]*i.Value)).ToList();
                if(held.Count==0)continue;
                // For example, inputs A weighing 3 (needing 2) and B weighing 1 (needing 1) with
                // an amount of 4 give a sum of 7, and (7+3)/4=2.
                var units=checked((c.Any?held.Min():held.Sum())+c.Amount-1)/c.Amount;
                if(!found.TryGetValue(c.Output,out var old)||units<old)found[c.Output]=units;
            }
            // New weights are applied only after the pass, so outputs within a round use earlier
            // rounds' values. The loop ends when a round finds nothing new.
            if(found.Count==0)return weights;
            foreach(var item in found)weights[item.Key]=item.Value;
        }
    }
}
[BepInPlugin(GUID,"BalancedFisherman","1.0.0")]
sealed class Plugin:BaseUnityPlugin
{
    const string GUID="Solrerix.BalancedFisherman";
    void Awake()
    {
        // Reads the version the fishing.dock plugin declares through BepInEx.
        var version=BepInEx.Bootstrap.Chainloader.PluginInfos["fishing.dock"].Metadata.Version;
        if(!Compatibility.SupportedVersion(version))throw new NotSupportedException("Unsupported fishing dock version: "+version);
        Compatibility.RequireApi(typeof(FishingDock.Dock),typeof(FishingDock.DockContainer),typeof(ZNetView),typeof(GameObject));
        new Harmony(GUID).PatchAll();
    }
    /// <summary>
    /// Runs after every ZNetScene.Awake, rebuilding the registry and overwriting the same file each
    /// time.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene),nameof(ZNetScene.Awake))]
    static class Export{static void Postfix()=>CatchRegistry.Build().Export(Path.Combine(Paths.ConfigPath,GUID+".tsv"));}
}
