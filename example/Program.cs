// Plays the host's part: loads the plug-in as BepInEx does and fills a small world as the game does.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using static ItemDrop.ItemData;

// Registers the dependency's plug-in info under the GUID "fishing.dock", with the version taken
// from the first argument or "0.8.5" when there is none; a test passes "0.9.0" to get a refusal.
Chainloader.PluginInfos["fishing.dock"]=new PluginInfo{Metadata=new BepInPlugin("fishing.dock","FishingDock",args.FirstOrDefault()??"0.8.5")};
var plugin=Assembly.Load("Plugin").GetTypes().First(t=>t.IsSubclassOf(typeof(BaseUnityPlugin)));
// Awake is non-public, so it is called through reflection on a component attached to a fresh
// object; any exception it throws comes back wrapped in a TargetInvocationException.
plugin.GetMethod("Awake",BindingFlags.Instance|BindingFlags.NonPublic).Invoke(new GameObject("BepInEx").AddComponent(plugin),null);

var db=new GameObject("_GameMain").AddComponent<ObjectDB>();
// Creates a catch item and registers it with the database and the translation table. For example,
// "Fish2" gets the token "item_fish2", the shared name "$item_fish2" and the text "Pike".
// Consumables get a food value of 25 and all other items get 0.
ItemDrop Item(string name,string text,ItemType type)
{
    var drop=new GameObject(name).AddComponent<ItemDrop>();var token="item_"+name.ToLowerInvariant();
    drop.m_itemData.m_shared=new(){m_name="$"+token,m_itemType=type,m_food=type==ItemType.Consumable?25:0};
    Localization.instance.m_translations[token]=text;
    db.m_items.Add(drop.gameObject);
    return drop;
}
// Each entry is split at its first space only, so "Fish5 Troll fish" gives the name "Fish5" and
// the text "Troll fish".
foreach(var fish in "Fish1 Perch,Fish2 Pike,Fish3 Tuna,Fish4_cave Tetra,Fish5 Troll fish,Fish6 Giant herring,Fish7 Grouper,Fish8 Coral cod,Fish9 Anglerfish,Fish10 Northern salmon,Fish11 Magmafish,Fish12 Pufferfish".Split(',').Select(f=>f.Split(' ',2)))
    Item(fish[0],fish[1],ItemType.Material);
var station=new GameObject("piece_cookingstation").AddComponent<CookingStation>();
station.m_conversion.Add(new(){m_from=Item("FishRaw","Raw fish",ItemType.Material),m_to=Item("FishCooked","Cooked fish",ItemType.Consumable)});
// The cooking station only becomes visible through the scene's prefab list, which a test clears to
// remove the stock mapping.
var scene=new GameObject("_NetScene").AddComponent<ZNetScene>();
scene.m_prefabs.Add(station.gameObject);
// The static instances are set only here, after both lists are filled and after the plug-in's
// Awake has already run.
db.Awake();
scene.Awake();
// The file name comes from the GUID in the plug-in's own BepInPlugin attribute, not from the
// dependency registered above.
Console.Write(File.ReadAllText(Path.Combine(Paths.ConfigPath,plugin.GetCustomAttribute<BepInPlugin>().GUID+".tsv")));
