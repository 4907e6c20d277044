// Stand-in for the game's own types that the plug-in reads; the host fills them.
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB:MonoBehaviour{public static ObjectDB instance;public List<GameObject> m_items=new();public List<Recipe> m_recipes=new();public void Awake()=>instance=this;}
public class ZNetScene:MonoBehaviour{public static ZNetScene instance;public List<GameObject> m_prefabs=new();public void Awake()=>instance=this;}
public class ZNetView:MonoBehaviour{}
public class Character:MonoBehaviour{}
public class ItemDrop:MonoBehaviour
{
    public ItemData m_itemData=new();
    public class ItemData
    {
        public GameObject m_dropPrefab;public SharedData m_shared=new();
        public enum ItemType{Material,Consumable}
        public class SharedData{public string m_name;public ItemType m_itemType;public float m_food,m_foodStamina,m_foodEitr;}
    }
}
public class Recipe:Object{public ItemDrop m_item;public int m_amount;public bool m_enabled,m_requireOnlyOneIngredient;public Piece.Requirement[] m_resources;}
public class Piece:MonoBehaviour{public class Requirement{public ItemDrop m_resItem;public int m_amount;}}
public class ItemConversion{public ItemDrop m_from,m_to;public int m_producedItems;}
public class Station:MonoBehaviour{public List<ItemConversion> m_conversion=new();}
public class CookingStation:Station{}
public class Smelter:Station{}
public class Fermenter:Station{}
public class Localization
{
    public static Localization instance=new();
    public Dictionary<string,string> m_translations=new();
    /// <summary>
    /// This stub translates only a whole string that begins with '$' and returns any other text
    /// unchanged, while the game's Localize also replaces '$' tokens inside longer text.
    /// </summary>
    public string Localize(string text)=>text.StartsWith('$')&&m_translations.TryGetValue(text[1..],out var t)?t:text;
}
