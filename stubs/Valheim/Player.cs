// Stand-in for the game's Player: the local player's stats (health, stamina and eitr, their
// maximums from the base values plus food through GetTotalFoodValue, regeneration each frame),
// skills, foods, custom data (m_customData, saved with the profile), messages to MessageHud,
// input (move, run, jump, attack, bow draw, block) and the spawn.
using System.Collections.Generic;
using UnityEngine;

public partial class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();

    public partial class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        public bool CanEatAgain() => m_time < m_item.m_shared.m_foodBurnTime / 2f;
    }

    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_maxCarryWeight = 300f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_eitrRegen = 2f;
    public float m_eitrRegenDelay = 1f;
    public float m_runStaminaDrain = 10f;
    public float m_jumpStaminaUsage = 10f;
    public float m_healthRegenInterval = 10f;
    public int m_comfortLevel = 1;
    public string m_playerName = "Viking";

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public List<Food> m_foods = new List<Food>();
    public Skills m_skills;
    public float m_stamina = 50f;
    public float m_maxStamina = 50f;
    public float m_eitr;
    public float m_maxEitr;
    public float m_staminaRegenTimer;
    public float m_eitrRegenTimer;
    public float m_healthRegenTimer;
    public bool m_running;
    public string m_emote = "";

    public override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        m_customData = new Dictionary<string, string>();
        m_foods = new List<Food>();
        m_skills = GetComponent<Skills>();
        if (m_skills == null) m_skills = gameObject.AddComponent<Skills>();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public static List<Player> GetAllPlayers() => s_players;

    public override bool IsPlayer() => true;
    public string GetPlayerName() => m_playerName;
    public Skills GetSkills() => m_skills;

    // The player enters the world: full stats, as the local player.
    public void OnSpawned()
    {
        m_localPlayer = this;
        UpdateStats(0f);
        SetHealth(GetMaxHealth());
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
    }

    public void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || this != m_localPlayer) return;
        float dt = Time.deltaTime;
        if (!IsDead())
        {
            if (TakeInput()) PlayerInput(dt);
            else
            {
                m_moveDir = Vector3.zero;
                m_blocking = false;
                m_attackDrawTime = 0f;
            }
            Mover(dt);
        }
        UpdateFood(dt);
        UpdateStats(dt);
    }

    // The keys: WASD to move, Shift to run, Space to jump, Attack (with a bow: hold to draw) and Block.
    public void PlayerInput(float dt)
    {
        Vector3 dir = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) dir += Vector3.forward;
        if (Input.GetKey(KeyCode.S)) dir += Vector3.back;
        if (Input.GetKey(KeyCode.A)) dir += Vector3.left;
        if (Input.GetKey(KeyCode.D)) dir += Vector3.right;
        m_moveDir = dir.sqrMagnitude > 0f ? transform.rotation * dir.normalized : Vector3.zero;
        m_running = m_moveDir.sqrMagnitude > 0f && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        if (Input.GetKeyDown(KeyCode.Space)) Jump();
        // A click that belongs to a radial menu is neither an attack nor a block.
        if (Hud.InRadial())
        {
            m_blocking = false;
            return;
        }
        m_blocking = ZInput.GetButton("Block");
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon != null && weapon.m_shared.m_attack != null && weapon.m_shared.m_attack.m_bowDraw)
        {
            if (ZInput.GetButton("Attack") && !InAttack())
            {
                if (m_attackDrawTime <= 0f && !Attack.HaveAmmo(this, weapon)) return;
                m_attackDrawTime += dt;
                UseStamina(weapon.GetDrawStaminaDrain() * dt);
                UseEitr(weapon.GetDrawEitrDrain() * dt);
            }
            else if (m_attackDrawTime > 0f)
            {
                StartAttack(null, false);
                m_attackDrawTime = 0f;
            }
        }
        else if (ZInput.GetButtonDown("Attack"))
        {
            StartAttack(null, false);
        }
        else if (ZInput.GetButtonDown("SecondaryAttack"))
        {
            StartAttack(null, true);
        }
    }

    public void Mover(float dt)
    {
        if (m_moveDir.sqrMagnitude <= 0f) return;
        float velocidade = m_walkSpeed * GetJogSpeedFactor();
        if (m_running && HaveStamina())
        {
            velocidade = m_runSpeed * GetRunSpeedFactor();
            float gasto = m_runStaminaDrain * dt;
            m_seman.ModifyRunStaminaDrain(gasto, ref gasto, m_moveDir);
            UseStamina(gasto);
        }
        m_seman.ApplyStatusEffectSpeedMods(ref velocidade, m_moveDir);
        // This stub moves the transform directly, with no physics or collision; in the game,
        // Character moves the player by setting the velocity of its Rigidbody.
        transform.position += m_moveDir * (velocidade * dt);
    }

    public void Jump()
    {
        // This stub's Jump only spends stamina and never lifts the player; in the game,
        // Character's jump also gives the body an upward velocity.
        float gasto = m_jumpStaminaUsage;
        m_seman.ModifyJumpStaminaUsage(gasto, ref gasto);
        if (!HaveStamina(gasto)) return;
        UseStamina(gasto);
    }

    public float GetJogSpeedFactor() => 1f + GetEquipmentMovementModifier();
    public float GetRunSpeedFactor() => 1f + GetEquipmentMovementModifier();

    public float GetEquipmentMovementModifier()
    {
        float total = 0f;
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem })
            if (item != null) total += item.m_shared.m_movementModifier;
        return total;
    }

    public float GetMaxCarryWeight() => m_maxCarryWeight;

    // Input is for the world unless a window, the console or a popup has it.
    public bool TakeInput() =>
        this == m_localPlayer && !InventoryGui.IsVisible() && !Console.IsVisible() && !UnifiedPopup.IsVisible() && !IsDead();

    /// <summary>
    /// InPlaceMode, IsRiding and IsSleeping always return false in this stub; in the game they
    /// follow build mode, riding a saddled creature and sleeping in a bed.
    /// </summary>
    public bool InPlaceMode() => false;
    public bool IsRiding() => false;
    public bool IsSleeping() => false;
    public int GetComfortLevel() => m_comfortLevel;

    public void StartEmote(string emote, bool oneshot = true)
    {
        // This stub only stores the emote's name; in the game the emote is also played on the
        // character's animator.
        m_emote = emote;
    }

    // ---- Stats ----
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    // Maximums follow food; stamina and eitr come back after a pause, health every few seconds.
    public void UpdateStats(float dt)
    {
        GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        SetMaxHealth(hp);
        m_maxStamina = stamina;
        m_maxEitr = eitr;
        m_stamina = Mathf.Min(m_stamina, m_maxStamina);
        m_eitr = Mathf.Min(m_eitr, m_maxEitr);
        if (dt <= 0f || IsDead()) return;

        m_staminaRegenTimer -= dt;
        if (m_staminaRegenTimer <= 0f && m_stamina < m_maxStamina)
        {
            float fator = 1f;
            m_seman.ModifyStaminaRegen(ref fator);
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * fator * dt);
        }
        m_eitrRegenTimer -= dt;
        if (m_eitrRegenTimer <= 0f && m_eitr < m_maxEitr)
        {
            float fator = 1f;
            m_seman.ModifyEitrRegen(ref fator);
            m_eitr = Mathf.Min(m_maxEitr, m_eitr + m_eitrRegen * fator * dt);
        }
        m_healthRegenTimer += dt;
        if (m_healthRegenTimer >= m_healthRegenInterval)
        {
            m_healthRegenTimer = 0f;
            float cura = 0f;
            foreach (Food food in m_foods) cura += food.m_item.m_shared.m_foodRegen;
            float fator = 1f;
            m_seman.ModifyHealthRegen(ref fator);
            if (cura > 0f) Heal(cura * fator, false);
        }
    }

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;

    public void AddStamina(float v)
    {
        m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);
    }

    public override void UseStamina(float v)
    {
        if (v <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public override bool HaveStamina(float amount = 0f) => amount > 0f ? m_stamina >= amount : m_stamina > 0f;

    public void AddEitr(float v)
    {
        m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);
    }

    public override void UseEitr(float v)
    {
        if (v <= 0f) return;
        m_eitr = Mathf.Max(0f, m_eitr - v);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }

    public override bool HaveEitr(float amount = 0f) => amount > 0f ? m_eitr >= amount : m_eitr > 0f;

    // ---- Food ----
    public List<Food> GetFoods() => m_foods;

    public void UpdateFood(float dt)
    {
        foreach (Food food in m_foods.ToArray())
        {
            food.m_time -= dt;
            if (food.m_time <= 0f)
            {
                m_foods.Remove(food);
                Message(MessageHud.MessageType.Center, "$msg_food_done");
            }
        }
    }

    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (Food food in m_foods)
        {
            if (food.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                if (food.CanEatAgain()) return true;
                if (showMessages) Message(MessageHud.MessageType.Center, "$msg_nomore " + item.m_shared.m_name);
                return false;
            }
        }
        if (m_foods.Count < 3) return true;
        foreach (Food food in m_foods)
            if (food.CanEatAgain()) return true;
        if (showMessages) Message(MessageHud.MessageType.Center, "$msg_isfull");
        return false;
    }

    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, false)) return false;
        Food comida = m_foods.Find(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        if (comida == null)
        {
            if (m_foods.Count >= 3)
            {
                Food trocar = m_foods.Find(f => f.CanEatAgain());
                m_foods.Remove(trocar);
            }
            comida = new Food { m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name };
            m_foods.Add(comida);
        }
        comida.m_item = item;
        comida.m_health = item.m_shared.m_food;
        comida.m_stamina = item.m_shared.m_foodStamina;
        comida.m_eitr = item.m_shared.m_foodEitr;
        comida.m_time = item.m_shared.m_foodBurnTime;
        UpdateStats(0f);
        return true;
    }

    // Food is eaten (and one taken from the stack); other consumables only give their effect.
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f)
        {
            if (!CanEat(item, true) || !EatFood(item)) return false;
        }
        if (item.m_shared.m_consumeStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
        inventory.RemoveItem(item, 1);
        return true;
    }

    public override void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (!inventory.ContainsItem(item)) return;
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) ConsumeItem(inventory, item);
        else ToggleEquipped(item);
    }

    // ---- Skills and messages ----
    public override float GetSkillFactor(Skills.SkillType skill) => m_skills != null ? m_skills.GetSkillFactor(skill) : 0f;
    public override float GetRandomSkillFactor(Skills.SkillType skill) => m_skills != null ? m_skills.GetRandomSkillFactor(skill) : 1f;

    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (m_skills != null) m_skills.RaiseSkill(skill, value);
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool notifyInCenter = false)
    {
        if (this != m_localPlayer || MessageHud.instance == null) return;
        MessageHud.instance.ShowMessage(type, msg, amount, icon, notifyInCenter);
    }

    // The player does not leave the world on death: it lies dead until it spawns again.
    public override void OnDeath()
    {
        if (m_dead) return;
        m_dead = true;
        m_foods.Clear();
        m_seman.RemoveAllStatusEffects(true);
        Message(MessageHud.MessageType.Center, "$msg_youdied");
    }
}
