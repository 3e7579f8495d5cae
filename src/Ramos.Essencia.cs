/*
 * Defines the mage's elemental Essence weapon and the Harmony patches around it. A fixed list of
 * elements drives everything: the player's free element and current choice are stored as strings
 * in Player.m_customData, and one item per element is built by cloning the fireball staff through
 * Jotunn, with its projectile, hit effects, icon and hand visual recolored in the element's
 * colour. Selecting an element may need a timed second click and, when the summoned item is an
 * Essence, unequips it and summons again. Patches flag the local player's Essence shots so the
 * magic skill roll gets a floor, keep eitr unlimited and physical damage at zero while the
 * Iluminado power is active, and chain lightning from the local player's magic hits. A HUD patch
 * clones the guardian power frame twice to show the class power and the spectral weapon, and icons
 * are loaded from embedded resources through a cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>
    /// A Essência do Mago: a arma espectral do Iluminado, um item por elemento.
    ///
    /// Cada item copia o cajado da bola de fogo e dispara o projétil do elemento:
    /// o do cajado do jogo, ou a bola de fogo pintada na cor do elemento.
    /// O elemento escolhido fica no personagem; trocar com a essência na mão
    /// invoca de novo a arma, já no elemento novo.
    /// </summary>
    internal static class EssenciaDoMago
    {
        /// <summary>Propriedade do personagem (vai no save): o id do elemento escolhido.</summary>
        private const string ChaveEscolhido = "evlalin.talentos.elemento";
        /// <summary>Propriedade do personagem (vai no save): o id do elemento grátis.</summary>
        private const string ChaveGratis = "evlalin.talentos.elementogratis";
        /// <summary>O item do jogo que serve de modelo para todas as essências.</summary>
        private const string Modelo = "StaffFireball";
        /// <summary>
        /// Eitr cost written into each item's attack by CriarItem; while Iluminado is active the
        /// UseEitr and HaveEitr patches below bypass it for the local player.
        /// </summary>
        private const float EitrPorDisparo = 30f;
        /// <summary>
        /// Uniform scale of the projectile copy placed in the hand: at 0.5 it shows at half the
        /// prefab's size.
        /// </summary>
        private const float TamanhoNaMao = 0.5f;
        /// <summary>Segundos para o segundo clique que confirma o elemento grátis.</summary>
        private const float TempoParaConfirmar = 10f;

        /// <summary>Os elementos da Essência; o primeiro é o padrão.</summary>
        internal static readonly List<ElementoDaEssencia> Elementos = new List<ElementoDaEssencia>
        {
            new ElementoDaEssencia
            {
                // This first entry is the default: Escolhido falls back to Elementos[0], and
                // CriarItens copies its prefab and icon onto the weapon. With Fonte equal to
                // Modelo and Pintar unset, it fires the fireball staff's own projectile unpainted.
                Id = "fogo", Nome = "Fogo", Fonte = Modelo, Basico = true,
                Cor = new Color(1f, 0.45f, 0.10f),
                Dano = f => new HitData.DamageTypes { m_fire = f }
            },
            new ElementoDaEssencia
            {
                Id = "gelo", Nome = "Gelo", Fonte = "StaffIceShards", Basico = true,
                Cor = new Color(0.45f, 0.8f, 1f),
                Dano = f => new HitData.DamageTypes { m_frost = f }
            },
            new ElementoDaEssencia
            {
                Id = "relampago", Nome = "Relâmpago", Fonte = "StaffLightning", Basico = true,
                Cor = new Color(0.72f, 0.5f, 1f),
                Dano = f => new HitData.DamageTypes { m_lightning = f }
            },
            // Sem cajado próprio: a bola de fogo pintada na cor do elemento.
            new ElementoDaEssencia
            {
                Id = "veneno", Nome = "Veneno", Fonte = Modelo, Pintar = true,
                Cor = new Color(0.40f, 0.95f, 0.25f),
                Dano = f => new HitData.DamageTypes { m_poison = f }
            },
            new ElementoDaEssencia
            {
                Id = "espirito", Nome = "Espírito", Fonte = Modelo, Pintar = true,
                Cor = new Color(0.85f, 0.95f, 1f),
                Dano = f => new HitData.DamageTypes { m_spirit = f }
            }
        };

        /// <summary>
        /// Single shared slot for the pending free-element confirmation: clicking a different
        /// element replaces it, and confirmarAte holds the Time.time deadline.
        /// </summary>
        private static ElementoDaEssencia aConfirmar;
        private static float confirmarAte;

        /// <summary>
        /// Exact string match on Id; an unknown or null id yields null.
        /// </summary>
        internal static ElementoDaEssencia PorId(string id)
        {
            return Elementos.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>O elemento básico grátis do mago, se já foi escolhido.</summary>
        internal static ElementoDaEssencia Gratis(Player player)
        {
            string id;
            // Null when there is no player, no stored key, or the stored id no longer matches any
            // element.
            return player != null && player.m_customData.TryGetValue(ChaveGratis, out id)
                ? PorId(id)
                : null;
        }

        /// <summary>O elemento é básico e o mago ainda não escolheu o seu grátis?</summary>
        internal static bool PodeSerGratis(Player player, ElementoDaEssencia elemento)
        {
            // True only for Basico elements and only while Gratis returns null, so once a valid
            // free id is stored no element qualifies again.
            return player != null && elemento != null && elemento.Basico && Gratis(player) == null;
        }

        /// <summary>O mago liberou este elemento (na árvore ou pela própria chave) ou o ganhou como grátis?</summary>
        internal static bool Possui(Player player, ElementoDaEssencia elemento)
        {
            if (player == null || elemento == null) { return false; }
            // The free element counts as owned before any unlock check.
            if (Gratis(player) == elemento) { return true; }

            // Otherwise the element is owned through its own customData key (elemento.Chave) or
            // when Ramos.Nivel reports at least 1 for the branch sharing the element's id; with no
            // weapon or no such branch only the key path remains.
            ArmaEspectral arma = ArmasEspectrais.DoPoder(Poder.Iluminado);
            Ramo ramo = Ramos.PorId(elemento.Id);
            return player.m_customData.ContainsKey(elemento.Chave)
                || arma != null && ramo != null && Ramos.Nivel(player, arma, ramo, 0) >= 1;
        }

        /// <summary>O elemento em uso (ou o grátis / o primeiro, se a escolha sumir ou não valer mais).</summary>
        internal static ElementoDaEssencia Escolhido(Player player)
        {
            // The stored choice is used only if it still maps to an element the player owns.
            // Example: stored "veneno" without veneno unlocked and "gelo" as free element returns
            // gelo; with no free element it returns fogo.
            string id;
            if (player != null
                && player.m_customData.TryGetValue(ChaveEscolhido, out id)
                && PorId(id) is ElementoDaEssencia atual && Possui(player, atual))
            {
                return atual;
            }

            return Gratis(player) ?? Elementos[0];
        }

        /// <summary>Qual elemento esse item carrega (só vale para os itens de essência)?</summary>
        internal static ElementoDaEssencia DoItem(ItemDrop.ItemData item)
        {
            // Essence items are recognized by their drop prefab's name matched against each
            // element's Prefab; any other item, or null, yields null.
            if (item == null || item.m_dropPrefab == null) { return null; }

            string nome = item.m_dropPrefab.name;
            return Elementos.FirstOrDefault(e => e.Prefab == nome);
        }

        /// <summary>Este elemento espera o segundo clique que confirma o grátis?</summary>
        internal static bool Confirmando(ElementoDaEssencia elemento)
        {
            // True only for the same element and only until the deadline set in Selecionar passes.
            return elemento == aConfirmar && Time.time < confirmarAte;
        }

        /// <summary>
        /// O mago escolhe o elemento da Essência. Um elemento básico ainda não liberado vira
        /// o grátis (com confirmação); trocar de elemento só fora de combate.
        /// </summary>
        internal static string Selecionar(Player player, ElementoDaEssencia elemento)
        {
            ArmaEspectral arma = ArmasEspectrais.DoPoder(Poder.Iluminado);
            if (arma == null) { return "A Essência do Mago não foi criada."; }

            // Read before the free element is saved, so it reflects the state before this click.
            // Example: a new mage with nothing stored gets anterior = fogo; confirming fogo as
            // free then reaches the "já está em" branch below.
            ElementoDaEssencia anterior = Escolhido(player);
            string prologo = "";

            if (!Possui(player, elemento))
            {
                if (!PodeSerGratis(player, elemento))
                {
                    return "Libere o nó " + elemento.Nome + " (nível 1) na árvore da Essência para usar este elemento.";
                }

                // Checked before the confirmation prompt, so the permanent choice can't even start
                // during combat.
                if (Poderes.EmCombate) { return "Escolha o elemento grátis fora de combate."; }

                // O grátis é para sempre: pede um segundo clique.
                if (!Confirmando(elemento))
                {
                    // First click only arms the pending slot and returns the prompt; nothing is
                    // saved yet.
                    aConfirmar = elemento;
                    confirmarAte = Time.time + TempoParaConfirmar;
                    return elemento.Nome + " vai ser o seu elemento grátis, para sempre; os outros abrem com o nível 1 do ramo. "
                        + "Clique de novo em " + elemento.Nome + " para confirmar.";
                }

                // Second click within the time clears the slot, saves the free id for good, and
                // then continues through the same steps as an already owned element.
                aConfirmar = null;
                player.m_customData[ChaveGratis] = elemento.Id;
                prologo = elemento.Nome + " é o seu elemento grátis. ";
            }

            if (anterior == elemento)
            {
                return prologo.Length > 0
                    ? prologo + "A Essência já está em " + elemento.Nome + "."
                    : elemento.Nome + " já é o elemento da Essência.";
            }

            // After a confirmed free pick in combat the free id is already saved but the current
            // choice is not, hence the "liberado" message.
            if (Poderes.EmCombate) { return elemento.Nome + " liberado. Troque de elemento fora de combate."; }

            // The choice is stored before re-summoning, so any lookup of Escolhido during the new
            // summon already sees the new element.
            player.m_customData[ChaveEscolhido] = elemento.Id;

            // A essência na mão troca na hora.
            ItemDrop.ItemData invocada = ArmasEspectrais.Invocada(player);
            // Only when the summoned item is an Essence; it is unequipped and the weapon is
            // summoned again so the item in hand matches the new element.
            if (DoItem(invocada) != null)
            {
                player.UnequipItem(invocada, true);
                ArmasEspectrais.Invocar(player, arma);
            }

            return prologo + "Essência de " + elemento.Nome + " escolhida.";
        }

        /// <summary>Cria um item por elemento; a arma fica com o prefab e o ícone do primeiro.</summary>
        internal static void CriarItens(ArmaEspectral arma)
        {
            // Each element is isolated in try/catch, so one failing element is logged and the
            // others are still created.
            foreach (ElementoDaEssencia elemento in Elementos)
            {
                try
                {
                    CriarItem(arma, elemento);
                }
                catch (Exception erro)
                {
                    Plugin.Log.LogError(string.Format("Essência de {0}: erro ao criar o item: {1}", elemento.Nome, erro));
                }
            }

            // The weapon takes whatever the first element holds, which stays unset if its creation
            // returned early or threw.
            arma.PrefabCriado = Elementos[0].PrefabCriado;
            arma.Icone = Elementos[0].Icone;
        }

        private static void CriarItem(ArmaEspectral arma, ElementoDaEssencia elemento)
        {
            // The projectile is resolved first, so an element without one is skipped before any
            // item prefab is cloned or registered.
            GameObject projetil = ProjetilDe(elemento);
            if (projetil == null)
            {
                Plugin.Log.LogWarning("Essência de " + elemento.Nome + ": nenhum projétil do jogo encontrado.");
                return;
            }

            // Clones the fireball staff under the element's own prefab name.
            CustomItem item = new CustomItem(elemento.Prefab, Modelo);
            if (item.ItemPrefab == null || item.ItemDrop == null)
            {
                Plugin.Log.LogWarning("Essência de " + elemento.Nome + ": não deu para copiar StaffFireball.");
                return;
            }

            // Turns the clone into a weightless, valueless, single-quality item without durability
            // or repair, removes per-level damage, and swaps in the element's projectile and eitr
            // cost.
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_name = "Essência de " + elemento.Nome;
            shared.m_description = arma.Descricao;
            shared.m_weight = 0f;
            shared.m_value = 0;
            shared.m_maxQuality = 1;
            shared.m_useDurability = false;
            shared.m_canBeReparied = false;
            shared.m_teleportable = true;
            shared.m_damagesPerLevel = default(HitData.DamageTypes);
            shared.m_attack.m_attackProjectile = projetil;
            shared.m_attack.m_attackEitr = EitrPorDisparo;

            // Tints the embedded Essence icon with two colours from the element colour: 35% of it,
            // and a mix 55% toward white. For fogo (1, 0.45, 0.10) these are (0.35, 0.1575, 0.035)
            // and (1, 0.7525, 0.595); a null result falls back to the untinted icon.
            elemento.Icone = VisualEspectral.Tingir(Icone.Essencia, elemento.Cor * 0.35f, Color.Lerp(elemento.Cor, Color.white, 0.55f));
            if (elemento.Icone == null) { elemento.Icone = Icone.Essencia; }
            shared.m_icons = new[] { elemento.Icone };

            // The hand visual is rebuilt on the prefab before ItemManager registers the item.
            EssenciaNaMao(item.ItemPrefab, projetil, elemento);
            ItemManager.Instance.AddItem(item);
            // Set only when creation reached this point.
            elemento.PrefabCriado = item.ItemPrefab;

            Plugin.Log.LogInfo("Essência de " + elemento.Nome + " pronta (projétil " + projetil.name + ").");
        }

        /// <summary>O projétil do cajado do elemento; se faltar ou pedir pintura, uma cópia pintada na cor dele.</summary>
        private static GameObject ProjetilDe(ElementoDaEssencia elemento)
        {
            // Cases: fogo uses the fireball projectile as is; gelo and relampago use their staff's
            // projectile as is when it exists; veneno and espirito clone the fireball projectile
            // and paint it; if the model itself has no projectile the result is null.
            GameObject projetil = ProjetilDoItem(elemento.Fonte);
            bool pintar = elemento.Pintar;

            // The fallback applies only when Fonte differs from Modelo, since asking for the model
            // again would give the same null.
            if (projetil == null && elemento.Fonte != Modelo)
            {
                Plugin.Log.LogInfo("Essência de " + elemento.Nome + ": " + elemento.Fonte + " não existe; usando a bola de fogo pintada.");
                projetil = ProjetilDoItem(Modelo);
                pintar = true;
            }

            if (projetil == null || !pintar) { return projetil; }

            // The clone is named after the element's prefab plus "_Projetil"; if cloning fails the
            // unpainted original is returned instead of nothing.
            GameObject pintado = PrefabManager.Instance.CreateClonedPrefab(elemento.Prefab + "_Projetil", projetil);
            if (pintado == null) { return projetil; }

            VisualEspectral.Pintar(pintado, elemento.Cor);
            // The clone's hit effects are repainted before it is registered with PrefabManager.
            PintarEfeitos(pintado.GetComponent<Projectile>(), elemento);
            PrefabManager.Instance.AddPrefab(pintado);
            return pintado;
        }

        private static GameObject ProjetilDoItem(string nome)
        {
            // Any missing link (prefab, ItemDrop, projectile) yields null.
            GameObject prefab = PrefabManager.Instance.GetPrefab(nome);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null ? drop.m_itemData.m_shared.m_attack.m_attackProjectile : null;
        }

        /// <summary>Os efeitos de acerto com partículas ou luz ganham cópias pintadas na cor do elemento.</summary>
        private static void PintarEfeitos(Projectile projetil, ElementoDaEssencia elemento)
        {
            // No-op when the projectile component, its hit effect list or the prefab array is
            // missing.
            if (projetil == null || projetil.m_hitEffects == null || projetil.m_hitEffects.m_effectPrefabs == null) { return; }

            EffectList.EffectData[] efeitos = projetil.m_hitEffects.m_effectPrefabs;
            for (int i = 0; i < efeitos.Length; i++)
            {
                GameObject efeito = efeitos[i].m_prefab;
                if (efeito == null) { continue; }
                // Only effects with a ParticleSystem or Light anywhere below them, inactive ones
                // included, are cloned; the others keep their original prefab.
                if (efeito.GetComponentInChildren<ParticleSystem>(true) == null
                    && efeito.GetComponentInChildren<Light>(true) == null)
                {
                    continue;
                }

                // The index in the name keeps clones unique, e.g. "<Prefab>_Efeito2" for slot 2.
                GameObject pintado = PrefabManager.Instance.CreateClonedPrefab(string.Format("{0}_Efeito{1}", elemento.Prefab, i), efeito);
                if (pintado == null) { continue; }

                VisualEspectral.Pintar(pintado, elemento.Cor);
                // Only clones carrying a ZNetView are registered with PrefabManager; the rest are
                // referenced straight from the effect slot.
                if (pintado.GetComponent<ZNetView>() != null)
                {
                    PrefabManager.Instance.AddPrefab(pintado);
                }
                // The slot is replaced in place, so the painted clone is what the hit effect list
                // spawns from then on.
                efeitos[i].m_prefab = pintado;
            }
        }

        /// <summary>Tira o cajado do modelo e põe na mão uma cópia só visual do projétil, com luz.</summary>
        private static void EssenciaNaMao(GameObject item, GameObject projetil, ElementoDaEssencia elemento)
        {
            // Both attach points of the staff copy are emptied, removing the staff model.
            foreach (string nomeDoPonto in new[] { "attach", "attach_back" })
            {
                Transform ponto = item.transform.Find(nomeDoPonto);
                if (ponto == null) { continue; }

                // Children are removed from the last index down so the remaining indices stay
                // valid, and immediately so they are gone before the new visual is parented.
                for (int i = ponto.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.DestroyImmediate(ponto.GetChild(i).gameObject);
                }
                foreach (Renderer renderer in ponto.GetComponents<Renderer>())
                {
                    renderer.enabled = false;
                }
            }

            // Only the hand point gets the new visual; attach_back stays empty.
            Transform mao = item.transform.Find("attach");
            if (mao == null)
            {
                Plugin.Log.LogWarning("Essência de " + elemento.Nome + ": o modelo não tem o ponto da mão (attach).");
                return;
            }

            // The projectile copy is made visual-only, set at the hand's local origin with no
            // rotation, scaled by TamanhoNaMao and activated.
            GameObject naMao = PrefabManager.Instance.CreateClonedPrefab(elemento.Prefab + "_NaMao", projetil);
            if (naMao != null)
            {
                VisualEspectral.SoVisual(naMao);
                naMao.transform.SetParent(mao, false);
                naMao.transform.localPosition = Vector3.zero;
                naMao.transform.localRotation = Quaternion.identity;
                naMao.transform.localScale = Vector3.one * TamanhoNaMao;
                naMao.SetActive(true);
            }

            // The light is added to the hand point even when the projectile copy could not be
            // cloned.
            VisualEspectral.AdicionarLuz(mao, 2.5f, 1.5f, elemento.Cor);
        }
    }

    /// <summary>Marca o disparo da Essência pelo jogador local, enquanto a rajada sai.</summary>
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    internal static class DisparoDaEssencia
    {
        /// <summary>
        /// True only while FireProjectileBurst runs for a local character whose weapon is an
        /// Essence; PisoDaHabilidade reads it during that call.
        /// </summary>
        internal static bool Disparando;

        /// <summary>
        /// Recomputed on every burst, so a non-Essence shot clears any earlier value.
        /// </summary>
        private static void Prefix(Attack __instance)
        {
            Disparando = Efeitos.EhLocal(__instance.m_character) && EssenciaDoMago.DoItem(__instance.m_weapon) != null;
        }

        /// <summary>
        /// A Finalizer runs even when the method throws, so the flag never stays set into later
        /// skill rolls.
        /// </summary>
        private static void Finalizer()
        {
            Disparando = false;
        }
    }

    /// <summary>No disparo da Essência, a habilidade de magia rende no mínimo o piso configurado.</summary>
    [HarmonyPatch(typeof(Skills), "GetRandomSkillFactor")]
    internal static class PisoDaHabilidade
    {
        private static void Postfix(Skills __instance, Skills.SkillType skillType, ref float __result)
        {
            // The config value is a percentage; the floor applies only during an Essence shot and
            // only when the real skill factor is below it.
            float piso = Plugin.PisoDaEssencia.Value / 100f;
            if (!DisparoDaEssencia.Disparando || __instance.GetSkillFactor(skillType) >= piso) { return; }

            // Draws uniformly within ±0.15 of a center between 0.4 and 1, clamped to 0..1.
            // Example: 50 gives piso 0.5, center 0.7, result 0.55 to 0.85; 100 gives center 1,
            // result 0.85 to 1.
            float centro = Mathf.Lerp(0.4f, 1f, piso);
            __result = Mathf.Lerp(Mathf.Clamp01(centro - 0.15f), Mathf.Clamp01(centro + 0.15f), UnityEngine.Random.value);
        }
    }

    /// <summary>Dois quadros no HUD, copiados do poder do guardião: o poder de classe e a arma espectral.</summary>
    [HarmonyPatch(typeof(Hud), "UpdateGuardianPower")]
    internal static class HudDoPoder
    {
        /// <summary>
        /// Horizontal gap in HUD units between adjacent frames.
        /// </summary>
        private const float Espaco = 8f;

        /// <summary>
        /// Cached copies of the guardian frame; both are copied again together when poder's root
        /// has been destroyed.
        /// </summary>
        private static Quadro poder;
        private static Quadro arma;

        private static void Postfix(Hud __instance, Player player)
        {
            // Only poder is checked; if either copy fails nothing is shown this frame and copying
            // is retried on the next call.
            if (poder == null || poder.Raiz == null)
            {
                poder = Copiar(__instance, "evlalin_PoderDeClasse");
                arma = Copiar(__instance, "evlalin_ArmaEspectral");
                if (poder == null || arma == null) { return; }
            }

            Poder escolhido = Poderes.Escolhido(player);
            // The power frame needs a chosen power at level 1 or more; the weapon frame also needs
            // that power's spectral weapon at level 1 or more.
            bool temPoder = escolhido != Poder.Nenhum && Poderes.Nivel(player, escolhido) >= 1;
            ArmaEspectral espectral = temPoder ? ArmasEspectrais.DoPoder(escolhido) : null;
            bool temArma = espectral != null && ArmasEspectrais.Nivel(player, espectral) >= 1;

            // Visibility is set on every call, so frames hide as soon as the conditions fail.
            poder.Mostrar(temPoder);
            arma.Mostrar(temArma);
            if (!temPoder) { return; }

            RectTransform guardiao = __instance.m_gpRoot;
            float deslocamento = 0f;
            // The power frame sits right of the guardian frame when it is visible, else in its
            // place. Example: a guardian frame 120 wide puts it 128 to the right.
            if (guardiao.gameObject.activeSelf)
            {
                deslocamento = Largura(guardiao) + Espaco;
            }
            poder.Raiz.anchoredPosition = guardiao.anchoredPosition + new Vector2(deslocamento, 0f);

            bool ativo = Poderes.Ativo(escolhido);
            double recarga = Poderes.RecargaRestante(player);
            poder.Icone.sprite = Poderes.IconeDe(escolhido);
            // White when active or ready; otherwise the HUD's own dimmed colour while recharging.
            poder.Icone.color = ativo || recarga <= 0d ? Color.white : Hud.s_colorRedBlueZeroAlpha;
            poder.Nome.text = Poderes.Nome[(int)escolhido];
            // Remaining active time takes priority, then remaining cooldown, then the localized
            // "ready" text.
            poder.Tempo.text = ativo
                ? "Ativo " + StatusEffect.GetTimeString(Poderes.AtivoRestante, false, false)
                : recarga > 0d
                    ? StatusEffect.GetTimeString((float)recarga, false, false)
                    : Localization.instance.Localize("$hud_ready");

            if (!temArma) { return; }

            // The weapon frame follows the power frame, shifted by its width plus the gap.
            arma.Raiz.anchoredPosition = poder.Raiz.anchoredPosition + new Vector2(Largura(poder.Raiz) + Espaco, 0f);
            bool invocada = ArmasEspectrais.Invocada(player) != null;
            arma.Icone.sprite = ArmasEspectrais.IconePara(espectral, player);
            arma.Icone.color = invocada ? Color.white : Hud.s_colorRedBlueZeroAlpha;
            arma.Nome.text = ArmasEspectrais.NomePara(espectral, player);
            // Shows "Invocada" when summoned, otherwise the configured key.
            arma.Tempo.text = invocada ? "Invocada" : string.Format("Tecla {0}", Plugin.TeclaArma.Value);
        }

        private static float Largura(RectTransform quadro)
        {
            // Width of the frame and all its children measured in its own space, times its
            // horizontal scale.
            return RectTransformUtility.CalculateRelativeRectTransformBounds(quadro).size.x * quadro.localScale.x;
        }

        /// <summary>Copia o quadro do poder do guardião, deixando só o visual e o layout.</summary>
        private static Quadro Copiar(Hud hud, string nomeDoObjeto)
        {
            RectTransform raiz = hud.m_gpRoot;
            // Null when the HUD lacks the guardian frame or any of its icon, name or cooldown
            // elements.
            if (raiz == null || hud.m_gpIcon == null || hud.m_gpName == null || hud.m_gpCooldown == null) { return null; }

            // Relative paths are taken on the original, so the same children can be found inside
            // the copy.
            string caminhoIcone = Caminho(raiz, hud.m_gpIcon.transform);
            string caminhoNome = Caminho(raiz, hud.m_gpName.transform);
            string caminhoTempo = Caminho(raiz, hud.m_gpCooldown.transform);

            GameObject copia = UnityEngine.Object.Instantiate(raiz.gameObject, raiz.parent);
            copia.name = nomeDoObjeto;

            Quadro quadro = new Quadro { Raiz = (RectTransform)copia.transform };
            // During a creation pass poder is still unset only for the first copy, so the
            // hierarchy is logged once per pass.
            if (poder == null || poder.Raiz == null)
            {
                Plugin.Log.LogInfo("Quadros do mod no HUD, copiados de: " + Hierarquia(quadro.Raiz));
            }

            // An empty path means the element is the root itself, which Achar returns directly.
            quadro.Icone = Achar(quadro.Raiz, caminhoIcone).GetComponent<Image>();
            quadro.Nome = Achar(quadro.Raiz, caminhoNome).GetComponent<TMP_Text>();
            quadro.Tempo = Achar(quadro.Raiz, caminhoTempo).GetComponent<TMP_Text>();

            // Strips every script except graphics, layout and mask components, so no
            // guardian-frame logic runs on the copy; Image and TMP_Text are Graphic, so the
            // references just found survive.
            foreach (MonoBehaviour componente in copia.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!(componente is Graphic) && !(componente is LayoutGroup) && !(componente is LayoutElement)
                    && !(componente is ContentSizeFitter) && !(componente is Mask) && !(componente is RectMask2D))
                {
                    UnityEngine.Object.Destroy(componente);
                }
            }

            // Every other text in the copy is hidden; only Nome and Tempo stay visible.
            foreach (TMP_Text texto in copia.GetComponentsInChildren<TMP_Text>(true))
            {
                if (texto != quadro.Nome && texto != quadro.Tempo)
                {
                    texto.enabled = false;
                }
            }

            LayoutElement layout = copia.GetComponent<LayoutElement>();
            if (layout == null)
            {
                layout = copia.AddComponent<LayoutElement>();
            }
            // Set so a parent layout group does not reposition the copy; Postfix places it by
            // anchoredPosition.
            layout.ignoreLayout = true;

            return quadro;
        }

        /// <summary>
        /// Walks from alvo up to the root, excluding the root, joining names with "/"; alvo equal
        /// to the root gives "". Example: root/Icon/Image yields "Icon/Image".
        /// </summary>
        private static string Caminho(Transform raizDoCaminho, Transform alvo)
        {
            string caminho = "";
            for (Transform atual = alvo; atual != null && atual != raizDoCaminho; atual = atual.parent)
            {
                caminho = caminho.Length == 0 ? atual.name : atual.name + "/" + caminho;
            }
            return caminho;
        }

        private static Transform Achar(Transform raizDoCaminho, string caminho)
        {
            return caminho.Length != 0 ? raizDoCaminho.Find(caminho) : raizDoCaminho;
        }

        /// <summary>
        /// Recursive dump in the form "name [Comp1 Comp2 ] { child ... }" used by the log above.
        /// </summary>
        private static string Hierarquia(Transform t)
        {
            StringBuilder texto = new StringBuilder(t.name);
            texto.Append(" [");
            foreach (Component componente in t.GetComponents<Component>())
            {
                texto.Append(componente.GetType().Name).Append(' ');
            }
            texto.Append(']');
            foreach (Transform filho in t)
            {
                texto.Append(" { ").Append(Hierarquia(filho)).Append(" }");
            }
            return texto.ToString();
        }

        private sealed class Quadro
        {
            internal RectTransform Raiz;
            internal Image Icone;
            internal TMP_Text Nome;
            internal TMP_Text Tempo;

            internal void Mostrar(bool mostrar)
            {
                // SetActive is called only when the state actually changes.
                if (Raiz.gameObject.activeSelf != mostrar)
                {
                    Raiz.gameObject.SetActive(mostrar);
                }
            }
        }
    }

    /// <summary>Os ícones embutidos na DLL, carregados uma vez.</summary>
    internal static class Icone
    {
        /// <summary>
        /// Each access goes through Carregar, which serves the cached sprite after the first load.
        /// </summary>
        internal static Sprite Essencia
        {
            get { return Carregar("Talentos.essencia.png"); }
        }

        internal static Sprite Arvore
        {
            get { return Carregar("Talentos.arvore.png"); }
        }

        private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

        private static Sprite Carregar(string recursoNome)
        {
            Sprite guardado;
            // A cached sprite is reused only while Unity still considers it alive; a destroyed one
            // is loaded again.
            if (Cache.TryGetValue(recursoNome, out guardado) && guardado != null) { return guardado; }

            using (Stream recurso = typeof(Icone).Assembly.GetManifestResourceStream(recursoNome))
            {
                // A missing resource is not cached, so every access retries and logs the warning
                // again.
                if (recurso == null)
                {
                    Plugin.Log.LogWarning("Ícone não encontrado na DLL: " + recursoNome);
                    return null;
                }

                using (MemoryStream memoria = new MemoryStream())
                {
                    recurso.CopyTo(memoria);
                    // The 2x2 texture is only a starting size: LoadImage replaces it with the
                    // image's own size. No mipmaps; the sprite pivot is centered.
                    Texture2D textura = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    textura.LoadImage(memoria.ToArray());
                    textura.filterMode = FilterMode.Bilinear;
                    Sprite sprite = Sprite.Create(textura, new Rect(0f, 0f, textura.width, textura.height), new Vector2(0.5f, 0.5f));
                    Cache[recursoNome] = sprite;
                    return sprite;
                }
            }
        }
    }

    /// <summary>O poder do Iluminado está ativo?</summary>
    internal static class Iluminado
    {
        internal static bool Ativo
        {
            get { return Poderes.Ativo(Poder.Iluminado); }
        }
    }

    /// <summary>Iluminado ativo: o eitr não se gasta.</summary>
    [HarmonyPatch(typeof(Player), "UseEitr")]
    internal static class EitrInfinitoUsar
    {
        private static bool Prefix(Player __instance)
        {
            // Returning false skips the original UseEitr, only for the local player while
            // Iluminado is active.
            return !Efeitos.EhLocal(__instance) || !Iluminado.Ativo;
        }
    }

    /// <summary>Iluminado ativo: sempre há eitr.</summary>
    [HarmonyPatch(typeof(Player), "HaveEitr")]
    internal static class EitrInfinitoTer
    {
        private static bool Prefix(Player __instance, ref bool __result)
        {
            if (Efeitos.EhLocal(__instance) && Iluminado.Ativo)
            {
                // Forces true and skips the original check.
                __result = true;
                return false;
            }
            return true;
        }
    }

    /// <summary>Iluminado ativo: o dano físico recebido é zerado.</summary>
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    internal static class ImuneAFisico
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            // Physical damage types are zeroed before RPC_Damage processes the hit; elemental and
            // other damage pass unchanged.
            if (hit != null && Efeitos.EhLocal(__instance) && Iluminado.Ativo)
            {
                hit.m_damage.m_blunt = 0f;
                hit.m_damage.m_slash = 0f;
                hit.m_damage.m_pierce = 0f;
                hit.m_damage.m_chop = 0f;
                hit.m_damage.m_pickaxe = 0f;
            }
        }
    }

    /// <summary>
    /// Passivo do Iluminado: o acerto de magia do jogador salta em raio para os
    /// inimigos mais próximos do alvo, com uma fração do dano.
    /// </summary>
    [HarmonyPatch(typeof(Character), "Damage")]
    internal static class RaioEmCadeia
    {
        /// <summary>
        /// At most 3 extra targets within 10 units, each taking 30% of the triggering hit's total
        /// damage.
        /// </summary>
        private const int Saltos = 3;
        private const float Alcance = 10f;
        private const float Fracao = 0.3f;

        /// <summary>
        /// alvo.Damage below re-enters this Postfix; the flag makes those nested calls return, so a
        /// chain never spawns further chains.
        /// </summary>
        private static bool emCadeia;

        private static void Postfix(Character __instance, HitData hit)
        {
            Player jogador = Player.m_localPlayer;
            // Only the local player's magic hits on something other than itself, with the
            // Iluminado passive active.
            if (emCadeia || jogador == null || hit == null || __instance == jogador
                || hit.GetAttacker() != jogador || !Combate.Magia(hit.m_skill)
                || !Poderes.PassivoAtivo(Poder.Iluminado))
            {
                return;
            }

            // Example: a hit totalling 40 sends 12 lightning damage to each target.
            float dano = hit.GetTotalDamage() * Fracao;
            if (dano <= 0f) { return; }

            Vector3 origem = __instance.GetCenterPoint();
            // Living, untamed non-players outside the Players faction within range of the hit
            // character, nearest first, up to Saltos; distances use transform positions.
            List<Character> alvos = Character.GetAllCharacters()
                .Where(c => c != null && c != __instance && !c.IsPlayer() && !c.IsTamed() && !c.IsDead()
                    && c.m_faction != Character.Faction.Players
                    && Vector3.Distance(c.transform.position, __instance.transform.position) <= Alcance)
                .OrderBy(c => Vector3.Distance(c.transform.position, __instance.transform.position))
                .Take(Saltos)
                .ToList();
            if (alvos.Count == 0) { return; }

            // The finally block clears the flag even if a Damage call throws.
            emCadeia = true;
            try
            {
                foreach (Character alvo in alvos)
                {
                    // Each jump is a fresh hit carrying only lightning damage, attributed to the
                    // player, with its direction taken from the struck character's center.
                    HitData salto = new HitData();
                    salto.m_damage.m_lightning = dano;
                    salto.m_point = alvo.GetCenterPoint();
                    salto.m_dir = (alvo.GetCenterPoint() - origem).normalized;
                    salto.m_skill = Skills.SkillType.None;
                    salto.SetAttacker(jogador);
                    alvo.Damage(salto);
                    Visual.Mostrar("lightning", alvo.GetCenterPoint());
                }
            }
            finally
            {
                emCadeia = false;
            }
        }
    }
}
