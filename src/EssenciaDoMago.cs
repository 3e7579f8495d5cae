/*
 * Defines five elemental variants of a summoned spell weapon and tracks, in each player's custom
 * data, which element is free and which is selected. At load, one item prefab per element is built
 * by copying a base staff, giving it a projectile and recoloring the hand visuals. While playing,
 * the selection is compared with the element of the weapon in hand, and TrocarNaMao unequips and
 * resummons it when they differ. Harmony patches scale the Eitr cost by element level, block
 * attacks when no free element is set or a swap or forming wait is active, and raise the random
 * skill factor during the local player's Essence shots. The static fields prontaEm,
 * trocouEmCombateEm and DisparoDaEssencia.Disparando carry state between these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// All state is static, so prontaEm and trocouEmCombateEm are shared by every player this code
    /// runs for.
    /// </summary>
    internal static class EssenciaDoMago
    {
        /// <summary>
        /// Holds the id of the selected element; Escolhido ignores it when that element is no
        /// longer owned.
        /// </summary>
        private const string ChaveEscolhido = "evlalin.talentos.elemento";
        /// <summary>
        /// Holds the id of the free element; once set, EscolherGratis refuses any change and
        /// answers with the ja_e message.
        /// </summary>
        private const string ChaveGratis = "evlalin.talentos.elementogratis";

        /// <summary>
        /// Base Eitr written into every item's attack; CustoDaEssencia divides by it to turn the
        /// game's cost into a multiplier.
        /// </summary>
        internal const float EitrDoItem = 30f;

        /// <summary>
        /// Prefab copied by every CustomItem, and fallback projectile source when an element's
        /// Fonte yields no projectile.
        /// </summary>
        private const string Modelo = "StaffFireball";
        private const float TamanhoNaMao = 0.5f;

        /// <summary>
        /// Order matters: Elementos[0] is the last fallback in Escolhido and gives the weapon its
        /// prefab and icon in CriarItens. Only Basico entries can be the free element, and Pintar
        /// entries get a recolored clone of their projectile.
        /// </summary>
        internal static readonly List<ElementoDaEssencia> Elementos = new List<ElementoDaEssencia>
        {
            new ElementoDaEssencia { Id = "fogo",   Cor = new Color(1f, 0.45f, 0.10f), Fonte = Modelo, Basico = true,
                                     Dano = f => new HitData.DamageTypes { m_fire = f } },
            new ElementoDaEssencia { Id = "gelo",   Cor = new Color(0.45f, 0.80f, 1f),  Fonte = "StaffIceShards", Basico = true,
                                     Dano = f => new HitData.DamageTypes { m_frost = f } },
            new ElementoDaEssencia { Id = "relampago", Cor = RaioDaEssencia.Roxo, Fonte = "StaffLightning", Basico = true,
                                     Dano = f => new HitData.DamageTypes { m_lightning = f },
                                     AjustarOrbe = RaioDaEssencia.PintarOrbe },
            new ElementoDaEssencia { Id = "veneno", Cor = new Color(0.4f, 0.95f, 0.25f),
                                     Fonte = Modelo, Pintar = true,
                                     Dano = f => new HitData.DamageTypes { m_poison = f } },
            new ElementoDaEssencia { Id = "espirito", Cor = new Color(0.85f, 0.95f, 1f), Fonte = Modelo,
                                     Pintar = true,
                                     Dano = f => new HitData.DamageTypes { m_spirit = f } },
        };

        internal static ElementoDaEssencia PorId(string id)
        {
            // Returns null for a null or unknown id; callers compare the returned instances by
            // reference.
            return Elementos.FirstOrDefault(e => e.Id == id);
        }

        // Bônus de dano do elemento: hoje só o de gelo aumenta o dano.
        internal static float MultiplicadorDoElemento(ElementoDaEssencia elemento)
        {
            // Example: DanoExtraDoGelo at 20 gives 1 + 20/100 = 1.2; any other element, or null,
            // gives 1.
            return elemento != null && elemento.Id == "gelo"
                ? 1f + Plugin.DanoExtraDoGelo.Value / 100f
                : 1f;
        }

        // Eitr que cada disparo daquele elemento queima, conforme o nível da sua
        // essência.
        internal static float EitrDoNivel(int nivel)
        {
            // Levels 0 and 1 both cost the base, since Max clamps nivel - 1 at zero. Example: base
            // 10, 5 per level, level 3 gives 10 + 5 × 2 = 20.
            return Plugin.EitrDaEssencia.Value + Plugin.EitrPorNivelDaEssencia.Value * Mathf.Max(0, nivel - 1);
        }

        // Quanto aquele elemento gasta hoje, pelo nível da ramificação dele.
        internal static float EitrDoDisparo(Player player, ElementoDaEssencia elemento)
        {
            // An element never bought has level 0 and so costs the base amount.
            return EitrDoNivel(NivelDoElemento(player, elemento));
        }

        // Elemento que o Mago tem de graça.
        internal static ElementoDaEssencia Gratis(Player player)
        {
            // A stored id that matches no element also ends in null through PorId.
            if (player == null || !player.m_customData.TryGetValue(ChaveGratis, out string id))
                return null;
            return PorId(id);
        }

        internal static bool PodeSerGratis(Player player, ElementoDaEssencia elemento)
        {
            // Only a basic element qualifies, only while no free one is set, and only if it is not
            // yet owned or all three basics are already owned.
            return player != null && elemento != null
                && elemento.Basico
                && Gratis(player) == null
                && (!Possui(player, elemento) || TemOsTresBasicos(player));
        }

        internal static bool TemOsTresBasicos(Player player)
        {
            // Possui counts the free element as owned, so this looks only at the Basico entries.
            return Elementos.Where(e => e.Basico).All(e => Possui(player, e));
        }

        // Quanto o Mago comprou daquele elemento no ramo Iluminado; zero
        // se nunca comprou. É esse nível que o custo do disparo segue.
        internal static int NivelDoElemento(Player player, ElementoDaEssencia elemento)
        {
            var ramificacao = ArmasEspectrais.DoPoder(Poder.Iluminado);
            var poder = Ramos.PorId(elemento?.Id);
            // Gives 0 when either the Iluminado branch or the element's power is not found.
            return ramificacao == null || poder == null ? 0 : Ramos.Nivel(player, ramificacao, poder);
        }

        internal static bool Possui(Player player, ElementoDaEssencia elemento)
        {
            if (player == null || elemento == null)
                return false;
            // Reference equality works because PorId returns the very instances held in Elementos.
            if (Gratis(player) == elemento)
                return true;

            var ramificacao = ArmasEspectrais.DoPoder(Poder.Iluminado);
            var poder = Ramos.PorId(elemento.Id);
            // Owned if custom data has the element's Chave key, or its level in the Iluminado
            // branch is at least 1.
            return player.m_customData.ContainsKey(elemento.Chave)
                || ramificacao != null && poder != null
                && Ramos.Nivel(player, ramificacao, poder) >= 1;
        }

        internal static ElementoDaEssencia Escolhido(Player player)
        {
            // Se o escolhido não está mais disponível, volta ao de graça.
            if (player != null && player.m_customData.TryGetValue(ChaveEscolhido, out string id))
            {
                var elemento = PorId(id);
                if (elemento != null && Possui(player, elemento))
                    return elemento;
            }
            // Never returns null: without a free element it falls back to Elementos[0], even when
            // that element is not owned.
            return Gratis(player) ?? Elementos[0];
        }

        internal static ElementoDaEssencia DoItem(ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null)
                return null;
            string nome = item.m_dropPrefab.name;
            // Matches the drop prefab's name against each element's Prefab; a null here is how the
            // patches tell non-Essence weapons apart.
            return Elementos.FirstOrDefault(e => e.Prefab == nome);
        }

        internal static bool PodeDisparar(Player player)
        {
            // Firing depends only on a free element being set, not on which element is selected.
            return Gratis(player) != null;
        }

        internal static string AvisoSemElemento
        {
            get { return Idioma.T("mago.aviso_sem_elemento"); }
        }

        internal static string EscolherGratis(Player player, ElementoDaEssencia elemento)
        {
            var atual = Gratis(player);
            if (atual != null)
                return Idioma.T("mago.gratis.ja_e",
                    ("elemento", atual.Nome));

            if (!PodeSerGratis(player, elemento))
            {
                if (elemento == null || !elemento.Basico)
                    return Idioma.T("mago.gratis.so_basicos",
                        ("fogo", PorId("fogo").Nome),
                        ("gelo", PorId("gelo").Nome),
                        ("relampago", PorId("relampago").Nome));

                return Idioma.T("mago.gratis.ja_tem",
                    ("elemento", elemento.Nome),
                    ("nivel", NivelDoElemento(player, elemento)));
            }
            // Checked only after eligibility, so an ineligible choice gets its specific message
            // even in combat.
            if (Poderes.EmCombate)
                return Idioma.T("mago.gratis.fora_de_combate");

            // PodeSerGratis has just passed, so owning this element here means all three basics
            // were owned; that picks the message key.
            bool tinhaOsTres = Possui(player, elemento);
            player.m_customData[ChaveGratis] = elemento.Id;
            // Both keys must be written before TrocarNaMao, which compares the weapon in hand
            // against Escolhido.
            player.m_customData[ChaveEscolhido] = elemento.Id;
            TrocarNaMao(player);
            return Idioma.T(
                tinhaOsTres ? "mago.gratis.escolhido_tinha_tres" : "mago.gratis.escolhido",
                ("elemento", elemento.Nome));
        }

        /// <summary>
        /// Time.time until which SeFormando stays true and EssenciaSeFormando blocks attacks.
        /// </summary>
        private static float prontaEm = 0f;

        /// <summary>
        /// -999 means no combat swap is pending; AoInvocar only reacts to a mark less than 5
        /// seconds old.
        /// </summary>
        private static float trocouEmCombateEm = -999f;

        internal static bool SeFormando
        {
            get { return Time.time < prontaEm; }
        }

        // Marca o instante da troca só quando ela acontece em combate.
        private static void Definir(Player player, ElementoDaEssencia elemento)
        {
            player.m_customData[ChaveEscolhido] = elemento.Id;
            // A swap out of combat resets the mark, so it also clears an earlier combat swap.
            trocouEmCombateEm = Poderes.EmCombate ? Time.time : -999f;
        }

        internal static void AoInvocar(ItemDrop.ItemData item)
        {
            // Example: swap in combat at t = 100, summon at t = 103 with a wait of 2 gives
            // prontaEm = 105; AfinidadeElemental.SemEspera skips the wait.
            if (DoItem(item) != null
                && Time.time - trocouEmCombateEm < 5f
                && !AfinidadeElemental.SemEspera)
                prontaEm = Time.time + Plugin.EsperaDaTrocaEmCombate.Value;

            // Zerado em toda invocação.
            trocouEmCombateEm = -999f;
        }

        // Há elemento diferente do escolhido na mão?
        internal static bool TrocaPendente(Player player)
        {
            // No swap counts as pending while Guardando is set or while the chosen power is not
            // Iluminado.
            if (player == null || ArmasEspectrais.Guardando
                || Poderes.Escolhido(player) != Poder.Iluminado)
                return false;

            var invocada = ArmasEspectrais.Invocada(player);
            var elemento = DoItem(invocada);
            // A true result keeps EssenciaSeFormando blocking attacks until Atualizar manages the
            // swap.
            return elemento != null
                && ArmasEspectrais.NaMao(player, invocada)
                && elemento != Escolhido(player);
        }

        internal static void Atualizar(Player player)
        {
            // Retries the swap on each call, but only once the player is neither attacking nor
            // dodging.
            if (TrocaPendente(player)
                && !player.InAttack() && !player.InDodge())
                TrocarNaMao(player);
        }

        private static bool Nadando(Player player)
        {
            // Both conditions are needed: swimming while touching the ground does not count.
            return player.IsSwimming() && !player.IsOnGround();
        }

        internal static string Usar(Player player, ElementoDaEssencia elemento)
        {
            // Without a free element every choice is refused, whether owned or not.
            if (!PodeDisparar(player))
                return Idioma.T("mago.usar.sem_gratis");

            if (!Possui(player, elemento))
                return Idioma.T("mago.usar.comprar", ("elemento", elemento.Nome));

            if (Escolhido(player) == elemento)
                return Idioma.T("mago.usar.ja_esta", ("elemento", elemento.Nome));

            // Definir must come first because TrocarNaMao reads the new selection to decide
            // whether to swap.
            Definir(player, elemento);
            TrocarNaMao(player);
            return Idioma.T("mago.usar.em_uso", ("essencia", elemento.NomeDaEssencia));
        }

        // A roda é uma lista dos elementos, e escolher um equipa a arma direto.
        // Se a Essência não está na mão ela aparece, e se está nela o que muda é
        // o elemento. O que já está na mão não pode ser escolhido de novo.
        internal static string UsarPelaRoda(Player player, ElementoDaEssencia elemento)
        {
            var ramificacao = ArmasEspectrais.DoPoder(Poder.Iluminado);
            if (ramificacao == null || !PodeDisparar(player))
                return AvisoSemElemento;

            if (!Possui(player, elemento))
                return Idioma.T("mago.roda.bloqueado",
                    ("elemento", elemento.Nome),
                    ("custo", Essencia.Formatar(Ramos.Custo(0, 1))));

            // Captured before Definir, since after it the comparison would always say equal.
            bool eraOutro = Escolhido(player) != elemento;
            if (eraOutro)
                Definir(player, elemento);

            var invocada = ArmasEspectrais.Invocada(player);
            // With an Essence already in hand and not being stored, only the element changes;
            // otherwise a new one is summoned through ChamarNaMao.
            if (DoItem(invocada) != null && ArmasEspectrais.NaMao(player, invocada)
                && !ArmasEspectrais.Guardando)
            {
                if (!eraOutro)
                    return Idioma.T("mago.usar.ja_esta", ("elemento", elemento.Nome));
                TrocarNaMao(player);
            }
            else
            {
                // The selection was already saved above, so refusing while swimming still keeps
                // the new element for later.
                if (Nadando(player))
                    return Idioma.T("mago.roda.na_agua", ("essencia", elemento.NomeDaEssencia));
                ArmasEspectrais.ChamarNaMao(player, ramificacao);
            }
            // On success the message is just the Essence's name.
            return elemento.NomeDaEssencia;
        }

        // Troca o elemento de verdade: desequipa a arma invocada e, se ela estava
        // na mão, invoca de novo com o elemento escolhido.
        private static void TrocarNaMao(Player player)
        {
            var ramificacao = ArmasEspectrais.DoPoder(Poder.Iluminado);
            var invocada = ArmasEspectrais.Invocada(player);
            var elemento = DoItem(invocada);
            // Nothing happens without the Iluminado branch, without a summoned Essence, when its
            // element already matches, or while Guardando is set.
            if (ramificacao == null || elemento == null || elemento == Escolhido(player)
                || ArmasEspectrais.Guardando)
                return;

            bool naMao = ArmasEspectrais.NaMao(player, invocada);
            // These early returns leave TrocaPendente true, so Atualizar retries later.
            if (Nadando(player) || naMao && (player.InAttack() || player.InDodge()))
                return;

            // If the selected element's prefab was never built, the current weapon is kept instead
            // of unequipping and summoning nothing.
            if (naMao && Escolhido(player).PrefabCriado == null)
                return;

            // When the Essence was not in hand it is only unequipped, not summoned again.
            player.UnequipItem(invocada, false);
            if (naMao)
                ArmasEspectrais.Invocar(player, ramificacao);
        }

        internal static void CriarItens(ArmaEspectral arma)
        {
            // Each step has its own try, so a failure in one effect set or one element does not
            // stop the rest.
            try
            {
                RaioDaEssencia.CriarMoldes();
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Essência de Relâmpago: erro ao montar os efeitos roxos: {ex}");
            }

            try
            {
                ExplosaoDoJuizo.CriarMoldes();
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Mão do Juízo Final: erro ao montar a explosão colorida: {ex}");
            }

            foreach (var elemento in Elementos)
            {
                try { CriarItem(arma, elemento); }
                catch (System.Exception ex)
                {
                    Plugin.Log.LogError($"Essência de {elemento.Id}: erro ao criar o item: {ex}");
                }
            }

            // The weapon takes the first element's prefab and icon; these are null if that
            // element's item failed to build.
            arma.PrefabCriado = Elementos[0].PrefabCriado;
            arma.Icone = Elementos[0].Icone;
        }

        private static void CriarItem(ArmaEspectral arma, ElementoDaEssencia elemento)
        {
            // The projectile is resolved first; without one no item is created and PrefabCriado
            // stays null.
            var projetil = ProjetilDe(elemento);
            if (projetil == null)
            {
                Plugin.Log.LogWarning($"Essência de {elemento.Id}: nenhum projétil do jogo encontrado.");
                return;
            }

            // The copy of Modelo is named by elemento.Prefab, which is the name DoItem matches
            // later.
            var item = new CustomItem(elemento.Prefab, Modelo);
            if (item.ItemPrefab == null || item.ItemDrop == null)
            {
                Plugin.Log.LogWarning($"Essência de {elemento.Id}: não deu para copiar {Modelo}.");
                return;
            }

            var shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_name = elemento.NomeDaEssencia;
            shared.m_description = arma.Descricao;
            shared.m_weight = 0;                          // magia não pesa nada no inventário
            shared.m_value = 0;
            shared.m_maxQuality = 1;
            shared.m_useDurability = false;
            shared.m_canBeReparied = false;
            shared.m_teleportable = true;
            // Per-level damage is cleared and quality capped at 1, so upgrades change nothing.
            shared.m_damagesPerLevel = default(HitData.DamageTypes);
            shared.m_attack.m_attackProjectile = projetil;
            // Fixed base cost; the real per-shot cost comes from CustoDaEssencia scaling it.
            shared.m_attack.m_attackEitr = EitrDoItem;
            shared.m_timedBlockBonus = 1.5f;
            shared.m_deflectionForce = 0;
            shared.m_deflectionForcePerLevel = 0;

            elemento.Icone = VisualEspectral.Tingir(Icone.Essencia,
                elemento.Cor * 0.35f, Color.Lerp(elemento.Cor, Color.white, 0.55f));
            // Falls back to the untinted icon when tinting returns null.
            if (elemento.Icone == null)
                elemento.Icone = Icone.Essencia;
            shared.m_icons = new[] { elemento.Icone };

            // The hand visuals go onto the prefab before AddItem registers it.
            EssenciaNaMao(item.ItemPrefab, projetil, elemento);

            // Tudo definido: entra no jogo.
            ItemManager.Instance.AddItem(item);
            // Set only after a full success; TrocarNaMao and CriarItens rely on it being null
            // otherwise.
            elemento.PrefabCriado = item.ItemPrefab;
            Plugin.Log.LogInfo($"Essência de {elemento.Id} pronta (projétil {projetil.name}).");
        }

        // Projétil do jogo, pintado na cor do elemento quando ele pede.
        private static GameObject ProjetilDe(ElementoDaEssencia elemento)
        {
            var projetil = ProjetilDoItem(elemento.Fonte);
            var pintar = elemento.Pintar;
            // When Fonte has no projectile and is not Modelo, the fireball is used and painting is
            // forced so the element keeps its own color.
            if (projetil == null && elemento.Fonte != Modelo)
            {
                Plugin.Log.LogInfo($"Essência de {elemento.Id}: {elemento.Fonte} não existe; usando a bola de fogo pintada.");
                projetil = ProjetilDoItem(Modelo);
                pintar = true;
            }
            // Unpainted elements share the game's own projectile prefab without cloning it.
            if (projetil == null || !pintar)
                return projetil;

            var clone = PrefabManager.Instance.CreateClonedPrefab(elemento.Prefab + "_Projetil", projetil);
            // If cloning fails the unpainted original is returned rather than nothing.
            if (clone == null)
                return projetil;

            VisualEspectral.Pintar(clone, elemento.Cor);
            PintarEfeitos(clone.GetComponent<Projectile>(), elemento);
            PrefabManager.Instance.AddPrefab(clone);
            return clone;
        }

        internal static GameObject ProjetilDoItem(string nome)
        {
            // Null when the prefab is missing or has no ItemDrop.
            var item = PrefabManager.Instance.GetPrefab(nome)?.GetComponent<ItemDrop>();
            return item != null ? item.m_itemData.m_shared.m_attack.m_attackProjectile : null;
        }

        // Clona as partículas do efeito de impacto do projétil e pinta: sem
        // isso a esfera viaja da cor certa mas explode na cor do impacto original.
        private static void PintarEfeitos(Projectile projetil, ElementoDaEssencia elemento)
        {
            if (projetil == null || projetil.m_hitEffects == null
                || projetil.m_hitEffects.m_effectPrefabs == null)
                return;

            var efeitos = projetil.m_hitEffects.m_effectPrefabs;
            for (int i = 0; i < efeitos.Length; i++)
            {
                var original = efeitos[i].m_prefab;
                if (original == null)
                    continue;
                // Only effects with a particle system or light, inactive children included, are
                // cloned; others keep their original prefab.
                if (original.GetComponentInChildren<ParticleSystem>(true) == null
                    && original.GetComponentInChildren<Light>(true) == null)
                    continue;

                var clone = PrefabManager.Instance.CreateClonedPrefab(
                    elemento.Prefab + "_Efeito" + i, original);
                if (clone == null)
                    continue;

                VisualEspectral.Pintar(clone, elemento.Cor);
                // Only clones carrying a ZNetView are registered with the PrefabManager.
                if (clone.GetComponent<ZNetView>() != null)
                    PrefabManager.Instance.AddPrefab(clone);

                efeitos[i].m_prefab = clone;
            }
        }

        // Esvazia os pontos "attach" e "attach_back" do modelo e põe na mão uma
        // cópia só visual do projétil, com uma luz na cor do elemento.
        private static void EssenciaNaMao(GameObject item, GameObject projetil, ElementoDaEssencia elemento)
        {
            foreach (var nome in new[] { "attach", "attach_back" })
            {
                var ponta = item.transform.Find(nome);
                if (ponta == null)
                    continue;
                // Walks backwards because DestroyImmediate removes each child at once and shifts
                // the later indices.
                for (int i = ponta.childCount - 1; i >= 0; i--)
                    UnityEngine.Object.DestroyImmediate(ponta.GetChild(i).gameObject);
                foreach (var render in ponta.GetComponents<Renderer>())
                    render.enabled = false;
            }

            var mao = item.transform.Find("attach");
            if (mao == null)
            {
                Plugin.Log.LogWarning($"Essência de {elemento.Id}: o modelo não tem o ponto da mão (attach).");
                return;
            }

            var orbe = PrefabManager.Instance.CreateClonedPrefab(elemento.Prefab + "_NaMao", projetil);
            if (orbe != null)
            {
                VisualEspectral.SoVisual(orbe);
                // Only entries with AjustarOrbe set, the lightning one here, get this extra
                // adjustment.
                elemento.AjustarOrbe?.Invoke(orbe);
                orbe.transform.SetParent(mao, false);
                orbe.transform.localPosition = Vector3.zero;
                orbe.transform.localRotation = Quaternion.identity;
                // Example: TamanhoNaMao at 0.5 draws the orb at half the projectile's size.
                orbe.transform.localScale = Vector3.one * TamanhoNaMao;
                orbe.SetActive(true);
            }

            VisualEspectral.AdicionarLuz(mao, 2.5f, 1.5f, elemento.Cor);
        }
    }

    // O custo de Eitr de cada disparo da Essência segue o nível do seu elemento.
    [HarmonyPatch(typeof(Attack), "GetAttackEitr", new System.Type[] { typeof(Character), typeof(ItemDrop.ItemData) })]
    internal static class CustoDaEssencia
    {
        static void Postfix(Character character, ItemDrop.ItemData weapon, ref float __result)
        {
            var elemento = EssenciaDoMago.DoItem(weapon);
            // Applies only to Essence items used by the local character, and leaves zero or
            // negative costs alone.
            if (elemento == null || __result <= 0 || !Efeitos.EhLocal(character))
                return;
            // Scales whatever the game computed instead of replacing it. Example: the game gives
            // 24, and a level cost of 45 turns it into 24 × 45 / 30 = 36.
            __result *= EssenciaDoMago.EitrDoDisparo((Player)character, elemento) / EssenciaDoMago.EitrDoItem;
        }
    }

    // Sem elemento de graça, a Essência não dispara: avisa e barra o ataque.
    [HarmonyPatch(typeof(Humanoid), "StartAttack")]
    internal static class EssenciaSemElemento
    {
        /// <summary>
        /// Time before which the warning is not shown again, so it appears at most once every 3
        /// seconds.
        /// </summary>
        private static float avisarDeNovo = 0f;

        static bool Prefix(Humanoid __instance, ref bool __result)
        {
            var player = __instance as Player;
            // The original attack runs for other characters, other weapons, or when a free element
            // is set.
            if (player == null || player != Player.m_localPlayer
                || EssenciaDoMago.DoItem(player.GetCurrentWeapon()) == null
                || EssenciaDoMago.PodeDisparar(player))
                return true;

            if (Time.time >= avisarDeNovo)
            {
                avisarDeNovo = Time.time + 3f;
                player.Message(MessageHud.MessageType.Center, EssenciaDoMago.AvisoSemElemento);
            }
            // Returning false skips the original StartAttack, and __result reports that no attack
            // started.
            __result = false;
            return false;
        }
    }

    // Impede o ataque enquanto a mão troca de elemento, e enquanto uma das
    // Essências se forma.
    [HarmonyPatch(typeof(Humanoid), "StartAttack")]
    internal static class EssenciaSeFormando
    {
        private static bool Prefix(Humanoid __instance, ref bool __result)
        {
            // && binds tighter than ||, so the attack is blocked only for the local player's
            // Essence while it is forming or a swap is pending.
            if (__instance != Player.m_localPlayer
                || EssenciaDoMago.DoItem(__instance.GetCurrentWeapon()) == null
                || !EssenciaDoMago.SeFormando
                && !EssenciaDoMago.TrocaPendente((Player)__instance))
                return true;

            __result = false;
            return false;
        }
    }

    // Marca quando o jogador local está disparando uma das Essências.
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    internal static class DisparoDaEssencia
    {
        /// <summary>
        /// Read by PisoDaHabilidade while the burst is being fired.
        /// </summary>
        internal static bool Disparando;

        static void Prefix(Attack __instance)
        {
            // Recomputed on every burst, so a shot from another weapon clears it.
            Disparando = Efeitos.EhLocal(__instance.m_character)
                && EssenciaDoMago.DoItem(__instance.m_weapon) != null;
        }

        // Reset pelo finalizer, para não vazar o estado se o disparo lançar exceção.
        static void Finalizer()
        {
            Disparando = false;
        }
    }

    // Garante um piso de habilidade nos disparos da Essência.
    [HarmonyPatch(typeof(Skills), "GetRandomSkillFactor")]
    internal static class PisoDaHabilidade
    {
        static void Postfix(Skills __instance, Skills.SkillType skillType, ref float __result)
        {
            // Example: PisoDaEssencia at 50 gives a floor of 0.5.
            float piso = Plugin.PisoDaEssencia.Value / 100f;
            // Acts only during an Essence burst and only when the real skill factor is below the
            // floor.
            if (!DisparoDaEssencia.Disparando || __instance.GetSkillFactor(skillType) >= piso)
                return;

            float media = Mathf.Lerp(0.4f, 1f, piso);
            // With floor 0.5, media is 0.7 and the result is random between 0.55 and 0.85; Clamp01
            // keeps the bounds inside 0 to 1, so a floor of 1 gives 0.85 to 1.
            __result = Mathf.Lerp(Mathf.Clamp01(media - 0.15f), Mathf.Clamp01(media + 0.15f), UnityEngine.Random.value);
        }
    }
}
