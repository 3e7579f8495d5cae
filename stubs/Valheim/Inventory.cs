// Stand-in for the game's Inventory: a width x height grid of item stacks. Items are added by
// prefab name or as ItemData (stacking onto equal stacks, then into the first empty slot),
// removed, counted and found by position.
using System.Collections.Generic;
using UnityEngine;

public partial class Inventory
{
    public string m_name = "";
    public Sprite m_bkg;
    public int m_width = 8;
    public int m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public System.Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        return null;
    }

    public Vector2i FindEmptySlot(bool topFirst = true)
    {
        // This stub ignores topFirst and always searches from the top row down; in the game a
        // false topFirst searches from the bottom row up.
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }

    // A stack of the same item and quality that still has room.
    public ItemDrop.ItemData FindFreeStackItem(string name, int quality, float worldLevel)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && item.m_quality == quality && item.m_stack < item.m_shared.m_maxStackSize)
                return item;
        return null;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        int resto = item.m_stack;
        if (item.m_shared.m_maxStackSize > 1)
        {
            while (resto > 0)
            {
                ItemDrop.ItemData pilha = FindFreeStackItem(item.m_shared.m_name, item.m_quality, item.m_worldLevel);
                if (pilha == null) break;
                int cabe = Mathf.Min(pilha.m_shared.m_maxStackSize - pilha.m_stack, resto);
                pilha.m_stack += cabe;
                resto -= cabe;
            }
        }
        if (resto > 0)
        {
            Vector2i vaga = FindEmptySlot();
            if (vaga.x < 0)
            {
                Changed();
                return resto < item.m_stack;
            }
            item.m_stack = resto;
            item.m_gridPos = vaga;
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    // A new stack of the item named by its prefab, split into full stacks as needed.
    public ItemDrop.ItemData AddItem(string name, int stack = 1, int quality = 1, int variant = 0, long crafterID = 0L, string crafterName = "")
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) return null;
        ItemDrop.ItemData ultimo = null;
        int falta = stack;
        while (falta > 0)
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_quality = quality;
            item.m_variant = variant;
            item.m_crafterID = crafterID;
            item.m_crafterName = crafterName;
            item.m_durability = item.GetMaxDurability();
            item.m_equipped = false;
            item.m_stack = Mathf.Min(falta, Mathf.Max(1, item.m_shared.m_maxStackSize));
            falta -= item.m_stack;
            if (!AddItem(item)) return ultimo;
            ultimo = item;
        }
        return ultimo;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        amount = Mathf.Min(amount, item.m_stack);
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    // Takes the amount from the stacks with this name.
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0) break;
            if (item.m_shared.m_name != name || itemQuality >= 0 && item.m_quality != itemQuality) continue;
            int tira = Mathf.Min(item.m_stack, amount);
            item.m_stack -= tira;
            amount -= tira;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public ItemDrop.ItemData GetAmmoItem(string ammoName, string matchPrefabName = null)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if ((item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable)
                && item.m_shared.m_ammoType == ammoName
                && (matchPrefabName == null || item.m_dropPrefab != null && item.m_dropPrefab.name == matchPrefabName))
                return item;
        return null;
    }

    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        ItemDrop.ItemData alvo = GetItemAt(x, y);
        if (alvo == item) return;
        if (alvo != null && (alvo.m_shared.m_name != item.m_shared.m_name || alvo.m_quality != item.m_quality)) return;
        if (alvo != null)
        {
            int cabe = Mathf.Min(amount, alvo.m_shared.m_maxStackSize - alvo.m_stack);
            if (cabe <= 0) return;
            alvo.m_stack += cabe;
            fromInventory.RemoveItem(item, cabe);
        }
        else if (amount >= item.m_stack)
        {
            fromInventory.m_inventory.Remove(item);
            item.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(item);
            fromInventory.Changed();
        }
        else
        {
            ItemDrop.ItemData parte = item.Clone();
            parte.m_stack = amount;
            parte.m_gridPos = new Vector2i(x, y);
            item.m_stack -= amount;
            m_inventory.Add(parte);
            fromInventory.Changed();
        }
        Changed();
    }

    public void Changed() => m_onChanged?.Invoke();
}
