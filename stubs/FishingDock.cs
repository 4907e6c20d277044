// Stand-in for the fishing dock plug-in (GUID fishing.dock) that this plug-in balances: the API that Compatibility.RequireApi checks.
using UnityEngine;

namespace FishingDock;

public class Dock:MonoBehaviour{public DockContainer m_targetContainer;public GameObject m_productionEffect;void UpdateFishProduction(){}}
public class DockContainer:MonoBehaviour{ZNetView m_nview;bool Load()=>m_nview;void Save(){}void Awake(){}void OnDestroyed(){}string GetHoverText()=>name;}
