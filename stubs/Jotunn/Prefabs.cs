// Stand-in for Jotunn's prefab and item managers: clones of the game's prefabs, the mod's own
// prefabs, items and status effects, put into the game's ZNetScene and ObjectDB.
//
// Stand-in only, for the game stand-in to call at the moments Jotunn reacts to:
//   PrefabManager.Instance.AvisarPrefabsDoJogo()   the game's prefabs are loaded (main menu):
//                                                  raises OnVanillaPrefabsAvailable, then puts
//                                                  the custom prefabs, items and effects into
//                                                  ZNetScene.instance and ObjectDB.instance;
//   PrefabManager.Instance.RegistrarNaZNetScene(z) a ZNetScene woke up;
//   ItemManager.Instance.RegistrarNoObjectDB(db)   an ObjectDB woke up.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Entities
{
    public partial class CustomItem
    {
        /// <summary>A copy of the game's prefab <paramref name="basePrefabName"/>, named <paramref name="name"/>.</summary>
        public CustomItem(string name, string basePrefabName)
        {
            GameObject molde = Managers.PrefabManager.Instance.GetPrefab(basePrefabName);
            if (molde == null)
            {
                Managers.PrefabManager.Registro.LogWarning($"Failed to clone {basePrefabName}: prefab not found");
                return;
            }
            ItemPrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, molde);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
        }

        public GameObject ItemPrefab { get; }

        public ItemDrop ItemDrop { get; }
    }

    public partial class CustomStatusEffect
    {
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
        }

        public StatusEffect StatusEffect { get; }
    }
}

namespace Jotunn.Managers
{
    public partial class PrefabManager
    {
        internal static readonly ManualLogSource Registro = new ManualLogSource("Jotunn");

        private static PrefabManager instance;

        public static PrefabManager Instance => instance ??= new PrefabManager();

        /// <summary>The game's prefabs can be cloned now (raised by AvisarPrefabsDoJogo).</summary>
        public static event Action OnVanillaPrefabsAvailable;

        private readonly Dictionary<string, GameObject> proprios = new Dictionary<string, GameObject>();

        /// <summary>Holds the clones, inactive, so that they don't wake up as live objects.</summary>
        private GameObject recipiente;

        /// <summary>A prefab added by a mod, else the game's (ZNetScene, then ObjectDB).</summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (proprios.TryGetValue(name, out GameObject proprio) && proprio != null) return proprio;
            GameObject doJogo = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (doJogo == null && ObjectDB.instance != null) doJogo = ObjectDB.instance.GetItemPrefab(name);
            return doJogo;
        }

        /// <summary>An inactive copy of <paramref name="baseObject"/> named <paramref name="name"/>; AddPrefab registers it.</summary>
        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            if (string.IsNullOrEmpty(name) || baseObject == null)
                throw new ArgumentException("A name and a prefab to clone are needed.");
            if (recipiente == null)
            {
                recipiente = new GameObject("PrefabContainer");
                recipiente.SetActive(false);
            }
            GameObject clone = UnityEngine.Object.Instantiate(baseObject, recipiente.transform);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(GameObject prefab)
        {
            if (prefab == null) return;
            if (proprios.TryGetValue(prefab.name, out GameObject existente) && existente != null)
            {
                if (existente != prefab) Registro.LogWarning($"Custom prefab {prefab.name} already exists");
                return;
            }
            proprios[prefab.name] = prefab;
            if (ZNetScene.instance != null) Registrar(ZNetScene.instance, prefab);
        }

        /// <summary>Stand-in only: the game's prefabs are loaded; raises OnVanillaPrefabsAvailable and registers what the mods added.</summary>
        public void AvisarPrefabsDoJogo()
        {
            foreach (Action ouvinte in OnVanillaPrefabsAvailable?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { ouvinte(); }
                catch (Exception e) { Registro.LogError(e); }
            }
            if (ZNetScene.instance != null) RegistrarNaZNetScene(ZNetScene.instance);
            if (ObjectDB.instance != null) ItemManager.Instance.RegistrarNoObjectDB(ObjectDB.instance);
        }

        /// <summary>Stand-in only: puts the custom prefabs into a ZNetScene.</summary>
        public void RegistrarNaZNetScene(ZNetScene cena)
        {
            foreach (GameObject prefab in proprios.Values)
                if (prefab != null) Registrar(cena, prefab);
        }

        private static void Registrar(ZNetScene cena, GameObject prefab)
        {
            if (!cena.m_prefabs.Contains(prefab)) cena.m_prefabs.Add(prefab);
        }
    }

    public partial class ItemManager
    {
        private static ItemManager instance;

        public static ItemManager Instance => instance ??= new ItemManager();

        private readonly List<CustomItem> itens = new List<CustomItem>();
        private readonly List<CustomStatusEffect> efeitos = new List<CustomStatusEffect>();

        public bool AddItem(CustomItem customItem)
        {
            if (customItem?.ItemPrefab == null || customItem.ItemDrop == null) return false;
            if (itens.Exists(i => i.ItemPrefab != null && i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                PrefabManager.Registro.LogWarning($"Custom item {customItem.ItemPrefab.name} already exists");
                return false;
            }
            customItem.ItemDrop.m_itemData.m_dropPrefab = customItem.ItemPrefab;
            itens.Add(customItem);
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            if (ObjectDB.instance != null) RegistrarNoObjectDB(ObjectDB.instance);
            return true;
        }

        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect?.StatusEffect == null) return false;
            efeitos.Add(customStatusEffect);
            if (ObjectDB.instance != null) RegistrarNoObjectDB(ObjectDB.instance);
            return true;
        }

        /// <summary>Stand-in only: puts the custom items and status effects into an ObjectDB.</summary>
        public void RegistrarNoObjectDB(ObjectDB db)
        {
            foreach (CustomItem item in itens)
                if (item.ItemPrefab != null && !db.m_items.Contains(item.ItemPrefab)) db.m_items.Add(item.ItemPrefab);
            foreach (CustomStatusEffect efeito in efeitos)
                if (efeito.StatusEffect != null && !db.m_StatusEffects.Contains(efeito.StatusEffect)) db.m_StatusEffects.Add(efeito.StatusEffect);
        }
    }
}
