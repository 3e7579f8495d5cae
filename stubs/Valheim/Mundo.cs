// Stand-in only: the stand-in game's own world content and its entry points. Preparar() builds
// the ObjectDB and ZNetScene (items with recipes, a smelter and a cooking station, creatures with
// their drops, every boss Chefes names with its trophy, a trader, two boss altars in their
// locations, the status effects, a tree, a rock and a berry bush), CriarJogador() spawns the
// local player and Criar() spawns any prefab (a creature with its stars).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using ItemType = ItemDrop.ItemData.ItemType;

public static partial class Mundo
{
    // The English words for the $tokens of this world (Localization reads them).
    public static readonly Dictionary<string, string> Palavras = new Dictionary<string, string>
    {
        ["hud_ready"] = "Ready",
        ["msg_added"] = "Added",
        ["msg_skillup"] = "Skill improved",
        ["msg_food_done"] = "You feel hungry",
        ["msg_nomore"] = "You can't eat more of",
        ["msg_isfull"] = "You are too full",
        ["msg_youdied"] = "You died",
        ["msg_outof"] = "Out of",
        ["msg_offerwrong"] = "Wrong offering",
        ["msg_incompleteoffering"] = "Incomplete offering",
        ["msg_offerdone"] = "The offering was accepted",
        ["ammo_arrows"] = "arrows",
        ["item_food_duration"] = "Duration",
        ["item_food_health"] = "Health",
        ["item_food_stamina"] = "Stamina",
        ["item_food_eitr"] = "Eitr",
        ["item_value"] = "Value",
        ["item_weight"] = "Weight",
        ["item_quality"] = "Quality",
        ["item_eitruse"] = "Eitr use",
        ["item_blockpower"] = "Block power",
        ["item_questitem"] = "Quest item",
        ["item_noteleport"] = "This item can't be teleported",
        ["player"] = "Viking",
    };

    public static GameObject m_raiz;
    public static GameObject m_jogo;

    // The world content, built once.
    public static void Preparar()
    {
        if (m_jogo != null && ObjectDB.instance != null && ZNetScene.instance != null) return;
        m_jogo = new GameObject("_GameMain");
        m_jogo.AddComponent<ObjectDB>();
        m_jogo.AddComponent<ZNetScene>();
        m_jogo.AddComponent<ZoneSystem>();
        m_raiz = new GameObject("_Prefabs");
        m_raiz.SetActive(false);
        Efeitos();
        Itens();
        Estacoes();
        Criaturas();
        Natureza();
        Chefes();
        Lugares();
        Jogador();
    }

    // ---- Status effects ----
    private static void Efeitos()
    {
        ObjectDB db = ObjectDB.instance;
        db.m_StatusEffects.Add(Efeito<SE_Burning>("Burning", "$se_burning", 5f));
        db.m_StatusEffects.Add(Efeito<SE_Poison>("Poison", "$se_poison", 2f));
        db.m_StatusEffects.Add(Efeito<SE_Rested>("Rested", "$se_rested", 300f));
        db.m_StatusEffects.Add(Efeito<SE_Stats>("Cold", "$se_cold", 0f));
        db.m_StatusEffects.Add(Efeito<SE_Stats>("Freezing", "$se_freezing", 0f));
        SE_Shield escudo = Efeito<SE_Shield>("Staff_shield", "$se_shield", 120f);
        escudo.m_absorbDamage = 100f;
        escudo.m_levelUpSkillOnBreak = Skills.SkillType.BloodMagic;
        db.m_StatusEffects.Add(escudo);
        Palavras["se_burning"] = "Burning";
        Palavras["se_poison"] = "Poisoned";
        Palavras["se_rested"] = "Rested";
        Palavras["se_cold"] = "Cold";
        Palavras["se_freezing"] = "Freezing";
        Palavras["se_shield"] = "Staff shield";
    }

    private static T Efeito<T>(string nome, string token, float ttl) where T : StatusEffect
    {
        T efeito = ScriptableObject.CreateInstance<T>();
        efeito.name = nome;
        efeito.m_name = token;
        efeito.m_ttl = ttl;
        return efeito;
    }

    // ---- Items ----
    private static ItemDrop Item(string prefab, string nome, ItemType tipo, int pilha = 1, float peso = 1f, int valor = 0)
    {
        var go = new GameObject(prefab);
        go.transform.SetParent(m_raiz.transform, false);
        go.AddComponent<ZNetView>();
        ItemDrop drop = go.AddComponent<ItemDrop>();
        string token = "item_" + prefab.ToLowerInvariant();
        Palavras[token] = nome;
        ItemDrop.ItemData.SharedData dados = drop.m_itemData.m_shared;
        dados.m_name = "$" + token;
        dados.m_description = "$" + token + "_description";
        Palavras[token + "_description"] = nome + ".";
        dados.m_itemType = tipo;
        dados.m_maxStackSize = pilha;
        dados.m_weight = peso;
        dados.m_value = valor;
        dados.m_attack = new Attack { m_attackType = Attack.AttackType.None, m_attackStamina = 0f };
        dados.m_secondaryAttack = new Attack { m_attackType = Attack.AttackType.None, m_attackStamina = 0f };
        drop.m_itemData.m_dropPrefab = go;
        ObjectDB.instance.m_items.Add(go);
        ZNetScene.instance.m_prefabs.Add(go);
        return drop;
    }

    private static ItemDrop Arma(string prefab, string nome, ItemType tipo, Skills.SkillType pericia, HitData.DamageTypes dano, HitData.DamageTypes porNivel, float bloqueio, Attack ataque)
    {
        ItemDrop drop = Item(prefab, nome, tipo, 1, 2f);
        // The model's point that the hand holds, with the blade or limbs under it.
        var attach = new GameObject("attach");
        attach.transform.SetParent(drop.transform, false);
        var modelo = new GameObject("default");
        modelo.transform.SetParent(attach.transform, false);
        modelo.AddComponent<MeshFilter>();
        modelo.AddComponent<MeshRenderer>();
        ItemDrop.ItemData.SharedData dados = drop.m_itemData.m_shared;
        dados.m_skillType = pericia;
        dados.m_damages = dano;
        dados.m_damagesPerLevel = porNivel;
        dados.m_blockPower = bloqueio;
        dados.m_blockPowerPerLevel = 2f;
        dados.m_deflectionForce = 20f;
        dados.m_timedBlockBonus = 2f;
        dados.m_maxQuality = 4;
        dados.m_useDurability = true;
        dados.m_maxDurability = 100f;
        dados.m_attack = ataque;
        dados.m_secondaryAttack = new Attack { m_attackType = Attack.AttackType.None, m_attackStamina = 0f };
        drop.m_itemData.m_durability = dados.m_maxDurability;
        return drop;
    }

    private static Attack Golpe(float vigor, float alcance = 1.8f) => new Attack
    {
        m_attackType = Attack.AttackType.Horizontal,
        m_attackAnimation = "swing",
        m_attackStamina = vigor,
        m_attackRange = alcance,
        m_attackAngle = 90f,
    };

    private static Attack Arco() => new Attack
    {
        m_attackType = Attack.AttackType.Projectile,
        m_attackAnimation = "bow_fire",
        m_attackStamina = 0f,
        m_bowDraw = true,
        m_drawDurationMin = 0.8f,
        m_drawStaminaDrain = 10f,
        m_projectileVel = 60f,
        m_projectileVelMin = 2f,
        m_projectileAccuracy = 0f,
        m_projectileAccuracyMin = 20f,
        m_attackHitNoise = 30f,
    };

    private static Attack Cajado(GameObject projetil, float eitr, float velocidade) => new Attack
    {
        m_attackType = Attack.AttackType.Projectile,
        m_attackAnimation = "staff_fireball",
        m_attackStamina = 0f,
        m_attackEitr = eitr,
        m_attackProjectile = projetil,
        m_projectileVel = velocidade,
        m_projectileVelMin = velocidade,
        m_projectileAccuracy = 1f,
        m_projectileAccuracyMin = 1f,
        m_attackHitNoise = 30f,
    };

    private static GameObject Projetil(string prefab, float gravidade, float aoe, GameObject efeito)
    {
        var go = new GameObject(prefab);
        go.transform.SetParent(m_raiz.transform, false);
        go.AddComponent<ZNetView>();
        Projectile projetil = go.AddComponent<Projectile>();
        projetil.m_gravity = gravidade;
        projetil.m_aoe = aoe;
        projetil.m_ttl = 4f;
        projetil.m_rayRadius = 0.1f;
        if (efeito != null)
            projetil.m_hitEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = efeito, m_enabled = true } };
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static GameObject Faisca(string prefab)
    {
        var go = new GameObject(prefab);
        go.transform.SetParent(m_raiz.transform, false);
        var particulas = new GameObject("particles");
        particulas.transform.SetParent(go.transform, false);
        particulas.AddComponent<ParticleSystem>();
        go.AddComponent<TimedDestruction>();
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static HitData.DamageTypes Dano(float corte = 0f, float perfuracao = 0f, float impacto = 0f, float fogo = 0f, float gelo = 0f, float raio = 0f, float espirito = 0f, float lenha = 0f, float picareta = 0f) =>
        new HitData.DamageTypes { m_slash = corte, m_pierce = perfuracao, m_blunt = impacto, m_fire = fogo, m_frost = gelo, m_lightning = raio, m_spirit = espirito, m_chop = lenha, m_pickaxe = picareta };

    private static void Comida(ItemDrop drop, float vida, float vigor, float eitr, float duracao, float cura)
    {
        ItemDrop.ItemData.SharedData dados = drop.m_itemData.m_shared;
        dados.m_food = vida;
        dados.m_foodStamina = vigor;
        dados.m_foodEitr = eitr;
        dados.m_foodBurnTime = duracao;
        dados.m_foodRegen = cura;
    }

    private static void Receita(string item, int rendimento, params (string insumo, int quantos, int porNivel)[] insumos)
    {
        Recipe receita = ScriptableObject.CreateInstance<Recipe>();
        receita.name = "Recipe_" + item;
        receita.m_item = ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>();
        receita.m_amount = rendimento;
        var lista = new List<Piece.Requirement>();
        foreach (var (insumo, quantos, porNivel) in insumos)
            lista.Add(new Piece.Requirement { m_resItem = ObjectDB.instance.GetItemPrefab(insumo).GetComponent<ItemDrop>(), m_amount = quantos, m_amountPerLevel = porNivel });
        receita.m_resources = lista.ToArray();
        ObjectDB.instance.m_recipes.Add(receita);
    }

    private static ItemDrop De(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();

    private static void Itens()
    {
        // Materials.
        Item("Wood", "Wood", ItemType.Material, 50, 2f);
        Item("Stone", "Stone", ItemType.Material, 50, 2f);
        Item("Flint", "Flint", ItemType.Material, 30, 1f);
        Item("Resin", "Resin", ItemType.Material, 50, 0.3f);
        Item("LeatherScraps", "Leather scraps", ItemType.Material, 50, 0.5f);
        Item("DeerHide", "Deer hide", ItemType.Material, 50, 1f);
        Item("BoneFragments", "Bone fragments", ItemType.Material, 50, 0.5f);
        Item("Coal", "Coal", ItemType.Material, 50, 2f);
        Item("CopperOre", "Copper ore", ItemType.Material, 30, 10f);
        Item("TinOre", "Tin ore", ItemType.Material, 30, 10f);
        Item("IronScrap", "Scrap iron", ItemType.Material, 30, 10f);
        Item("Copper", "Copper", ItemType.Material, 30, 12f);
        Item("Tin", "Tin", ItemType.Material, 30, 12f);
        Item("Bronze", "Bronze", ItemType.Material, 30, 12f);
        Item("Iron", "Iron", ItemType.Material, 30, 12f);
        Item("Coins", "Coins", ItemType.Material, 999, 0.01f);
        Item("Ruby", "Ruby", ItemType.Material, 30, 0.1f, 20);
        Item("AncientSeed", "Ancient seed", ItemType.Material, 50, 1f);
        Item("HardAntler", "Hard antler", ItemType.Material, 50, 1f);
        Item("CryptKey", "Swamp key", ItemType.Material, 1, 1f);

        // Food.
        Comida(Item("Raspberry", "Raspberries", ItemType.Consumable, 50, 0.1f), 7f, 20f, 0f, 600f, 1f);
        Item("RawMeat", "Boar meat", ItemType.Material, 20, 1f);
        Comida(Item("CookedMeat", "Cooked boar meat", ItemType.Consumable, 20, 1f), 30f, 10f, 0f, 1200f, 2f);
        Comida(Item("MushroomMagecap", "Magecap", ItemType.Consumable, 50, 0.1f), 25f, 25f, 25f, 900f, 1f);

        // Trophies.
        foreach (var (prefab, nome) in new[]
                 {
                     ("TrophyBoar", "Boar trophy"), ("TrophyDeer", "Deer trophy"), ("TrophyGreydwarf", "Greydwarf trophy"),
                     ("TrophySkeleton", "Skeleton trophy"), ("TrophyEikthyr", "Eikthyr trophy"), ("TrophyTheElder", "The Elder trophy"),
                     ("TrophyBonemass", "Bonemass trophy"), ("TrophyDragonQueen", "Moder trophy"), ("TrophyGoblinKing", "Yagluth trophy"),
                     ("TrophySeekerQueen", "The Queen trophy"), ("TrophyFader", "Fader trophy"), ("TrophyFrozenKing", "Frozen King trophy"),
                 })
        {
            Item(prefab, nome, ItemType.Trophy, 20, 2f);
        }

        // Weapons and ammo.
        GameObject flecha = Projetil("bow_projectile", 5f, 0f, null);
        Arma("AxeFlint", "Flint axe", ItemType.OneHandedWeapon, Skills.SkillType.Axes, Dano(corte: 20f, lenha: 25f), Dano(corte: 4f, lenha: 5f), 6f, Golpe(12f));
        Arma("PickaxeAntler", "Antler pickaxe", ItemType.TwoHandedWeapon, Skills.SkillType.Pickaxes, Dano(perfuracao: 5f, picareta: 20f), Dano(picareta: 5f), 0f, Golpe(12f));
        Arma("KnifeFlint", "Flint knife", ItemType.OneHandedWeapon, Skills.SkillType.Knives, Dano(perfuracao: 10f), Dano(perfuracao: 3f), 4f, Golpe(8f, 1.5f));
        Arma("Club", "Club", ItemType.OneHandedWeapon, Skills.SkillType.Clubs, Dano(impacto: 12f), Dano(impacto: 3f), 6f, Golpe(10f));
        Arma("SwordBronze", "Bronze sword", ItemType.OneHandedWeapon, Skills.SkillType.Swords, Dano(corte: 35f), Dano(corte: 6f), 10f, Golpe(15f));
        Arma("SwordIron", "Iron sword", ItemType.OneHandedWeapon, Skills.SkillType.Swords, Dano(corte: 55f), Dano(corte: 6f), 16f, Golpe(15f));
        Arma("SwordSilver", "Silver sword", ItemType.OneHandedWeapon, Skills.SkillType.Swords, Dano(corte: 75f, espirito: 10f), Dano(corte: 6f), 22f, Golpe(16f));
        Arma("SwordBlackmetal", "Blackmetal sword", ItemType.OneHandedWeapon, Skills.SkillType.Swords, Dano(corte: 95f), Dano(corte: 6f), 28f, Golpe(18f));
        Arma("SwordGold", "Golden sword", ItemType.OneHandedWeapon, Skills.SkillType.Swords, Dano(corte: 95f), Dano(corte: 6f), 28f, Golpe(18f));
        Arma("BowGold", "Golden bow", ItemType.Bow, Skills.SkillType.Bows, Dano(perfuracao: 42f), Dano(perfuracao: 4f), 0f, Arco()).m_itemData.m_shared.m_ammoType = "$ammo_arrows";
        Arma("Bow", "Crude bow", ItemType.Bow, Skills.SkillType.Bows, Dano(perfuracao: 22f), Dano(perfuracao: 4f), 0f, Arco()).m_itemData.m_shared.m_ammoType = "$ammo_arrows";
        Arma("BowFineWood", "Finewood bow", ItemType.Bow, Skills.SkillType.Bows, Dano(perfuracao: 32f), Dano(perfuracao: 4f), 0f, Arco()).m_itemData.m_shared.m_ammoType = "$ammo_arrows";
        Arma("BowHuntsman", "Huntsman bow", ItemType.Bow, Skills.SkillType.Bows, Dano(perfuracao: 42f), Dano(perfuracao: 4f), 0f, Arco()).m_itemData.m_shared.m_ammoType = "$ammo_arrows";
        Attack besta = Arco();
        besta.m_bowDraw = false;
        besta.m_drawStaminaDrain = 0f;
        besta.m_requiresReload = true;
        besta.m_reloadTime = 3.5f;
        Arma("CrossbowArbalest", "Arbalest", ItemType.Bow, Skills.SkillType.Crossbows, Dano(perfuracao: 110f), Dano(perfuracao: 4f), 0f, besta).m_itemData.m_shared.m_ammoType = "$ammo_bolts";
        foreach (var (prefab, nome, dano) in new[] { ("ArrowWood", "Wood arrow", 22f), ("ArrowFlint", "Flint arrow", 27f), ("ArrowIron", "Iron arrow", 42f) })
        {
            ItemDrop seta = Item(prefab, nome, ItemType.Ammo, 100, 0.1f);
            seta.m_itemData.m_shared.m_ammoType = "$ammo_arrows";
            seta.m_itemData.m_shared.m_skillType = Skills.SkillType.Bows;
            seta.m_itemData.m_shared.m_damages = Dano(perfuracao: dano);
            seta.m_itemData.m_shared.m_attack = new Attack { m_attackType = Attack.AttackType.Projectile, m_attackStamina = 0f, m_attackProjectile = flecha, m_projectileVel = 60f, m_projectileVelMin = 2f };
        }
        ItemDrop escudo = Item("ShieldWood", "Wood shield", ItemType.Shield, 1, 4f);
        escudo.m_itemData.m_shared.m_blockPower = 10f;
        escudo.m_itemData.m_shared.m_blockPowerPerLevel = 5f;
        escudo.m_itemData.m_shared.m_timedBlockBonus = 2f;
        escudo.m_itemData.m_shared.m_skillType = Skills.SkillType.Blocking;
        escudo.m_itemData.m_shared.m_maxQuality = 3;

        // The game's effects that the mod plays or copies (particles and sounds alike: nothing is drawn or heard).
        foreach (string efeito in new[] { "fx_eikthyr_stomp", "fx_GP_Activation", "fx_redlightning_burst", "fx_fireball_staff_explosion",
            "sfx_lox_shout", "sfx_stafforbofahri_cast", "sfx_ghost_alert", "sfx_Potion_health_Start", "sfx_Potion_stamina_Start", "sfx_metal_shield_blocked" })
            Faisca(efeito);
        GameObject fogo = Projetil("staff_fireball_projectile", 1f, 2.5f, Faisca("vfx_fireball_hit"));
        GameObject gelo = Projetil("staff_iceshard_projectile", 0f, 0f, Faisca("fx_iceshard_hit"));
        GameObject raio = Projetil("staff_lightning_projectile", 0f, 0f, Faisca("fx_lightningstaffprojectile_hit"));
        Arma("StaffFireball", "Staff of embers", ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, Dano(impacto: 20f, fogo: 70f), Dano(fogo: 5f), 10f, Cajado(fogo, 35f, 25f));
        Arma("StaffIceShards", "Staff of frost", ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, Dano(perfuracao: 6f, gelo: 14f), Dano(gelo: 2f), 10f, Cajado(gelo, 5f, 40f));
        Arma("StaffLightning", "Dundr", ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, Dano(raio: 30f), Dano(raio: 3f), 10f, Cajado(raio, 12f, 50f));

        // Bare hands, not an item of the world.
        var maos = new GameObject("PlayerUnarmed");
        maos.transform.SetParent(m_raiz.transform, false);
        ItemDrop desarmado = maos.AddComponent<ItemDrop>();
        desarmado.m_itemData.m_shared.m_name = "Unarmed";
        desarmado.m_itemData.m_shared.m_itemType = ItemType.OneHandedWeapon;
        desarmado.m_itemData.m_shared.m_skillType = Skills.SkillType.Unarmed;
        desarmado.m_itemData.m_shared.m_damages = Dano(impacto: 6f);
        desarmado.m_itemData.m_shared.m_attack = Golpe(4f, 1.5f);

        // Recipes (amount per level for the quality upgrades).
        Receita("AxeFlint", 1, ("Wood", 5, 2), ("Flint", 4, 2));
        Receita("KnifeFlint", 1, ("Wood", 2, 1), ("Flint", 4, 2));
        Receita("Club", 1, ("Wood", 6, 3));
        Receita("SwordBronze", 1, ("Wood", 2, 1), ("Bronze", 8, 4), ("LeatherScraps", 2, 1));
        Receita("SwordIron", 1, ("Wood", 2, 1), ("Iron", 20, 10), ("LeatherScraps", 3, 1));
        Receita("Bow", 1, ("Wood", 10, 5), ("LeatherScraps", 8, 2));
        Receita("ArrowWood", 20, ("Wood", 8, 0));
        Receita("ArrowFlint", 20, ("Wood", 8, 0), ("Flint", 2, 0));
        Receita("ShieldWood", 1, ("Wood", 10, 5), ("Resin", 4, 2));
        Receita("Bronze", 1, ("Copper", 2, 0), ("Tin", 1, 0));
    }

    // A smelter and a cooking station, as pieces of the scene.
    private static void Estacoes()
    {
        var forno = new GameObject("smelter");
        forno.transform.SetParent(m_raiz.transform, false);
        Smelter fundicao = forno.AddComponent<Smelter>();
        fundicao.m_fuelItem = De("Coal");
        fundicao.m_fuelPerProduct = 2;
        fundicao.m_conversion.Add(new Smelter.ItemConversion { m_from = De("CopperOre"), m_to = De("Copper") });
        fundicao.m_conversion.Add(new Smelter.ItemConversion { m_from = De("TinOre"), m_to = De("Tin") });
        fundicao.m_conversion.Add(new Smelter.ItemConversion { m_from = De("IronScrap"), m_to = De("Iron") });
        ZNetScene.instance.m_prefabs.Add(forno);

        var grelha = new GameObject("piece_cookingstation");
        grelha.transform.SetParent(m_raiz.transform, false);
        CookingStation cozinha = grelha.AddComponent<CookingStation>();
        cozinha.m_conversion.Add(new CookingStation.ItemConversion { m_from = De("RawMeat"), m_to = De("CookedMeat") });
        ZNetScene.instance.m_prefabs.Add(grelha);
    }

    // ---- Creatures ----
    // A creature is a piece of the scene (see Peca) with a name, health, a body, AI and loot.
    private static GameObject Criatura<T>(string prefab, string nome, float vida, Character.Faction faccao, params (string item, int min, int max, float chance)[] drops)
        where T : Character
    {
        GameObject go = Peca<T>(prefab);
        T criatura = go.GetComponent<T>();
        string token = "enemy_" + prefab.ToLowerInvariant();
        Palavras[token] = nome;
        criatura.m_name = "$" + token;
        criatura.m_health = vida;
        criatura.m_faction = faccao;
        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        // The game's creatures have a skinned body (the mod's Eye of the Abyss copies it).
        visual.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = prefab };
        criatura.m_visual = visual;
        // Monsters hunt (MonsterAI); animals only graze.
        if (faccao != Character.Faction.AnimalsVeg) go.AddComponent<MonsterAI>();
        CharacterDrop loot = go.AddComponent<CharacterDrop>();
        foreach (var (item, min, max, chance) in drops)
            loot.m_drops.Add(new CharacterDrop.Drop { m_prefab = ObjectDB.instance.GetItemPrefab(item), m_amountMin = min, m_amountMax = max, m_chance = chance });
        return go;
    }

    private static void Criaturas()
    {
        Criatura<Character>("Boar", "Boar", 10f, Character.Faction.AnimalsVeg,
            ("RawMeat", 1, 2, 1f), ("LeatherScraps", 1, 1, 1f), ("TrophyBoar", 1, 1, 0.15f));
        Criatura<Character>("Deer", "Deer", 10f, Character.Faction.AnimalsVeg,
            ("RawMeat", 1, 2, 1f), ("DeerHide", 1, 2, 1f), ("TrophyDeer", 1, 1, 0.5f));
        Criatura<Humanoid>("Greydwarf", "Greydwarf", 40f, Character.Faction.ForestMonsters,
            ("Stone", 1, 1, 0.5f), ("Wood", 1, 1, 0.5f), ("Resin", 1, 2, 0.5f), ("TrophyGreydwarf", 1, 1, 0.05f));
        GameObject esqueleto = Criatura<Humanoid>("Skeleton", "Skeleton", 40f, Character.Faction.Undead,
            ("BoneFragments", 1, 2, 1f), ("TrophySkeleton", 1, 1, 0.1f));
        Character ossos = esqueleto.GetComponent<Character>();
        ossos.m_damageModifiers.m_spirit = HitData.DamageModifier.VeryWeak;
        ossos.m_damageModifiers.m_pierce = HitData.DamageModifier.Resistant;
        ossos.m_damageModifiers.m_poison = HitData.DamageModifier.Immune;
        Criatura<Humanoid>("Troll", "Troll", 600f, Character.Faction.ForestMonsters,
            ("Coins", 20, 40, 0.5f), ("LeatherScraps", 5, 5, 1f));
        GameObject draco = Criatura<Character>("Hatchling", "Drake", 100f, Character.Faction.MountainMonsters);
        Character dragao = draco.GetComponent<Character>();
        dragao.m_damageModifiers.m_fire = HitData.DamageModifier.Weak;
        dragao.m_damageModifiers.m_frost = HitData.DamageModifier.Immune;
    }

    // ---- A tree, a copper rock and a raspberry bush, as pieces of the scene ----
    private static GameObject Peca<T>(string prefab) where T : Component
    {
        var go = new GameObject(prefab);
        go.transform.SetParent(m_raiz.transform, false);
        go.AddComponent<ZNetView>();
        CapsuleCollider corpo = go.AddComponent<CapsuleCollider>();
        corpo.center = new Vector3(0f, 1f, 0f);
        corpo.radius = 0.5f;
        corpo.height = 2f;
        go.AddComponent<T>();
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static void Natureza()
    {
        Peca<TreeBase>("Beech1");
        Peca<MineRock5>("rock4_copper");
        Pickable arbusto = Peca<Pickable>("RaspberryBush").GetComponent<Pickable>();
        arbusto.m_itemPrefab = ObjectDB.instance.GetItemPrefab("Raspberry");
        arbusto.m_amount = 1;
    }

    private static void Chefes()
    {
        foreach (var (prefab, token, nome, vida, trofeu, material) in new[]
                 {
                     ("Eikthyr", "enemy_eikthyr", "Eikthyr", 500f, "TrophyEikthyr", "HardAntler"),
                     ("gd_king", "enemy_gdking", "The Elder", 2500f, "TrophyTheElder", "CryptKey"),
                     ("Bonemass", "enemy_bonemass", "Bonemass", 5000f, "TrophyBonemass", null),
                     ("Dragon", "enemy_dragon", "Moder", 7500f, "TrophyDragonQueen", null),
                     ("GoblinKing", "enemy_goblinking", "Yagluth", 10000f, "TrophyGoblinKing", null),
                     ("SeekerQueen", "enemy_seekerqueen", "The Queen", 12500f, "TrophySeekerQueen", null),
                     ("Fader", "enemy_fader", "Fader", 20000f, "TrophyFader", null),
                     ("FrozenKing", "enemy_frozenking", "Frozen King", 25000f, "TrophyFrozenKing", null),
                 })
        {
            var drops = new List<(string, int, int, float)> { (trofeu, 1, 1, 1f) };
            if (material != null) drops.Add((material, 1, 1, 1f));
            GameObject go = Criatura<Character>(prefab, nome, vida, Character.Faction.Boss, drops.ToArray());
            Character chefe = go.GetComponent<Character>();
            chefe.m_name = "$" + token;
            Palavras[token] = nome;
            chefe.m_boss = true;
            chefe.m_staggerWhenBlocked = false;
            go.GetComponent<CharacterDrop>().m_drops.ForEach(d => d.m_levelMultiplier = false);
        }
    }

    // ---- Trader, altars and the locations that hold them ----
    private static GameObject Altar(string prefab, string item, int quantos, string chefe)
    {
        var go = new GameObject(prefab);
        go.transform.SetParent(m_raiz.transform, false);
        go.AddComponent<ZNetView>();
        OfferingBowl altar = go.AddComponent<OfferingBowl>();
        altar.m_name = "$piece_offerbowl";
        altar.m_bossItem = De(item);
        altar.m_bossItems = quantos;
        altar.m_bossPrefab = ZNetScene.instance.GetPrefab(chefe);
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static void Lugar(string nome, GameObject conteudo)
    {
        var lugar = new GameObject(nome);
        lugar.transform.SetParent(m_raiz.transform, false);
        GameObject copia = Object.Instantiate(conteudo, lugar.transform);
        copia.name = conteudo.name;
        ZoneSystem.instance.m_locations.Add(new ZoneSystem.ZoneLocation
        {
            m_enable = true,
            m_prefabName = nome,
            m_prefab = new SoftReference<GameObject>(lugar),
        });
    }

    private static void Lugares()
    {
        Palavras["piece_offerbowl"] = "Sacrificial altar";
        var haldor = new GameObject("Haldor");
        haldor.transform.SetParent(m_raiz.transform, false);
        haldor.AddComponent<ZNetView>();
        Trader vendedor = haldor.AddComponent<Trader>();
        vendedor.m_name = "$npc_haldor";
        Palavras["npc_haldor"] = "Haldor";
        ItemDrop cinto = Item("BeltStrength", "Megingjord", ItemType.Utility, 1, 2f);
        cinto.m_itemData.m_shared.m_movementModifier = 0f;
        vendedor.m_items.Add(new Trader.TradeItem { m_prefab = cinto, m_stack = 1, m_price = 950 });
        vendedor.m_items.Add(new Trader.TradeItem { m_prefab = De("ArrowFlint"), m_stack = 50, m_price = 75 });
        vendedor.m_items.Add(new Trader.TradeItem { m_prefab = De("MushroomMagecap"), m_stack = 5, m_price = 60 });
        ZNetScene.instance.m_prefabs.Add(haldor);
        Lugar("Vendor_BlackForest", haldor);

        Lugar("Eikthyrnir", Altar("offeraltar_deer", "TrophyDeer", 2, "Eikthyr"));
        Lugar("GDKing", Altar("offeraltar_elder", "AncientSeed", 3, "gd_king"));
    }

    // ---- The player ----
    private static void Jogador()
    {
        var go = new GameObject("Player");
        go.transform.SetParent(m_raiz.transform, false);
        go.AddComponent<ZNetView>();
        go.AddComponent<Skills>();
        go.AddComponent<ZSyncAnimation>();
        VisEquipment maos = go.AddComponent<VisEquipment>();
        CapsuleCollider corpo = go.AddComponent<CapsuleCollider>();
        corpo.center = new Vector3(0f, 1f, 0f);
        corpo.radius = 0.4f;
        corpo.height = 1.8f;
        Player player = go.AddComponent<Player>();
        player.m_name = "$player";
        player.m_faction = Character.Faction.Players;
        player.m_health = 25f;
        player.m_unarmedWeapon = m_raiz.transform.Find("PlayerUnarmed").GetComponent<ItemDrop>();
        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        visual.AddComponent<Animator>();
        player.m_visual = visual;
        Transform Parte(string nome, Vector3 onde)
        {
            var parte = new GameObject(nome);
            parte.transform.SetParent(visual.transform, false);
            parte.transform.localPosition = onde;
            return parte.transform;
        }
        maos.m_rightHand = Parte("RightHand", new Vector3(0.3f, 1.1f, 0.2f));
        maos.m_leftHand = Parte("LeftHand", new Vector3(-0.3f, 1.1f, 0.2f));
        CharacterAnimEvent evento = visual.AddComponent<CharacterAnimEvent>();
        evento.m_eyes = new[] { Parte("EyeL", new Vector3(-0.04f, 1.65f, 0.1f)), Parte("EyeR", new Vector3(0.04f, 1.65f, 0.1f)) };
        evento.m_footIK = true;
        ZNetScene.instance.m_prefabs.Add(go);
    }

    // ---- Entry points ----

    // The local player enters the world; with a profile file, its custom data comes from it
    // (and Game.SavePlayerProfile writes it back there).
    public static Player CriarJogador(string perfil = null)
    {
        Preparar();
        GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), Vector3.zero, Quaternion.identity);
        Player player = go.GetComponent<Player>();
        Player.m_localPlayer = player;
        if (!string.IsNullOrEmpty(perfil))
        {
            if (Game.instance != null) Game.instance.m_perfil = perfil;
            CarregarJogador(player, perfil);
        }
        player.OnSpawned();
        return player;
    }

    // Any prefab of the scene at a point; a creature gets its stars (level = stars + 1).
    public static GameObject Criar(string prefab, int estrelas, Vector3 pos)
    {
        Preparar();
        GameObject modelo = ZNetScene.instance.GetPrefab(prefab);
        if (modelo == null) return null;
        Quaternion rotacao = Player.m_localPlayer != null && (Player.m_localPlayer.transform.position - pos).sqrMagnitude > 0.0001f
            ? Quaternion.LookRotation(new Vector3(Player.m_localPlayer.transform.position.x - pos.x, 0f, Player.m_localPlayer.transform.position.z - pos.z).normalized)
            : Quaternion.identity;
        GameObject go = Object.Instantiate(modelo, pos, rotacao);
        Character criatura = go.GetComponent<Character>();
        if (criatura != null && estrelas > 0) criatura.SetLevel(estrelas + 1);
        return go;
    }

    // The custom data as key=value lines (\n and \\ escaped).
    public static void SalvarJogador(string caminho)
    {
        // In this stub the profile is only the player's custom data, written as plain key=value
        // text lines. The game's PlayerProfile keeps a whole profile in its own binary file
        // format.
        Player player = Player.m_localPlayer;
        if (player == null) return;
        string pasta = Path.GetDirectoryName(Path.GetFullPath(caminho));
        if (!string.IsNullOrEmpty(pasta)) Directory.CreateDirectory(pasta);
        var linhas = new List<string>();
        foreach (KeyValuePair<string, string> par in player.m_customData)
            linhas.Add(Escapar(par.Key) + "=" + Escapar(par.Value));
        File.WriteAllLines(caminho, linhas);
    }

    public static void CarregarJogador(Player player, string caminho)
    {
        if (!File.Exists(caminho)) return;
        foreach (string linha in File.ReadAllLines(caminho))
        {
            int igual = linha.IndexOf('=');
            if (igual <= 0) continue;
            player.m_customData[Desescapar(linha.Substring(0, igual))] = Desescapar(linha.Substring(igual + 1));
        }
    }

    private static string Escapar(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("=", "\\e");

    private static string Desescapar(string s)
    {
        var saida = new System.Text.StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\\' && i + 1 < s.Length)
            {
                char c = s[++i];
                saida.Append(c == 'n' ? '\n' : c == 'e' ? '=' : c);
            }
            else saida.Append(s[i]);
        }
        return saida.ToString();
    }
}

// Effects leave the world after a while.
public partial class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 2f;
    public bool m_triggerOnAwake = true;
    public bool m_comecou;

    public void Awake()
    {
        if (m_triggerOnAwake) Trigger();
    }

    public void Trigger()
    {
        if (m_comecou) return;
        m_comecou = true;
        // In this stub the object is always removed with a plain Destroy once the timeout ends,
        // even when it has a ZNetView. In the game, TimedDestruction removes a networked object
        // through ZNetScene, and only on the owner.
        Destroy(gameObject, m_timeout);
    }
}
