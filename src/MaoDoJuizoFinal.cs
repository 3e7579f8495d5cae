using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // A tecla da Mao do Juizo Final.
    //
    // A magia dispara o raio de todos os elementos que o jogador dominou, bem mais forte do
    // que um tiro comum, e tem recarga propria pois cobra bastante Eitr.
    //
    // O tiro carregado leva um componente com os elementos. A recarga comeca assim que o
    // tiro sai, mesmo que ele erre.

    // Marca no projetil que a arma vai achar depois de voar.
    internal sealed class ProjetilDoJuizo : MonoBehaviour
    {
        /// <summary>
        /// Bits sets bit i for each owned element i. NaMao is the index of the element in hand.
        /// </summary>
        internal int Bits;
        internal int NaMao;
    }

    // Marca de que o projetil ja foi vestido.
    internal sealed class JuizoPintado : MonoBehaviour { }

    internal static class MaoDoJuizo
    {
        // A marca do projetil no ZDO.
        internal static readonly int ChaveDoJuizo = "evlalin_juizo".GetStableHashCode();

        // Ligado em `AoComecarDisparo` quando a magia esta carregada. `NesteDisparo` diz se o
        // que esta saindo agora e a magia, e `marcouProjetil`, se um projetil dela chegou a sair.
        internal static bool NesteDisparo;
        private static bool marcouProjetil;

        // A recarga corre desde que o tiro sai, nao desde que o golpe acerta.
        private static float prontaEm;

        // Proxima conferencia das esferas no ZDO.
        private static float conferirEm;

        // O teto do dano do raio, em multiplos do golpe normal, pelo nivel.
        internal static float Teto(int nivel)
            => 1f + (Plugin.TetoDoJuizo.Value - 1f) * (0.25f + 0.25f * Mathf.Clamp(nivel, 1, 3));

        internal static void RegistrarEfeitos()
        {
            // The charged effect is built at runtime and registered through Jotunn. It only exists
            // after this runs.
            StatusEffect carregada = ScriptableObject.CreateInstance<StatusEffect>();
            carregada.name = "evlalin_JuizoCarregado";
            carregada.m_icon = Icone.Arvore;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(carregada, false));
            hashCarregada = carregada.NameHash();
            efeitoCarregada = carregada;
            Nomear();
            // Nomear renames the effect again whenever the language changes.
            Idioma.Mudou += Nomear;
        }

        private static void Nomear()
        {
            Idioma.NomearEfeito(efeitoCarregada, hashCarregada,
                Magias.NomeDa("juizo_final"), Idioma.T("magia.juizo.dica"));
        }

        // O efeito que mostra a magia carregada.
        private static StatusEffect efeitoCarregada;
        private static int hashCarregada;
        private static bool carregada;

        // --- Carregar ---------------------------------------------------------------
        internal static void Carregar(Player player)
        {
            int nivel = Efeitos.N("juizo_final");
            string nome = Magias.NomeDa("juizo_final");
            if (!Magias.Pronta(player, nome, nivel, prontaEm)) return;

            // This stops a second charge from taking Eitr again while the first is still held.
            if (carregada)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("magia.juizo.ja_carregada",
                    ("magia", nome)));
                return;
            }

            // So o Iluminado usa esta magia.
            if (Poderes.Escolhido(player) != Poder.Iluminado)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("magia.juizo.so_mago",
                    ("magia", nome)));
                return;
            }

            if (!EssenciaDoMago.PodeDisparar(player))
            {
                player.Message(MessageHud.MessageType.Center, EssenciaDoMago.AvisoSemElemento);
                return;
            }

            // O Eitr e conferido na escala do jogo, `Game.m_eitrRate`.
            float custo = Magias.Custo(Plugin.EitrDoJuizo.Value);
            // The check is made at the game's Eitr rate. With a rate of 2 and a cost of 40, 80
            // Eitr is needed.
            if (player.GetEitr() < custo * Game.m_eitrRate)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("magia.eter_insuficiente",
                    ("magia", nome)));
                return;
            }

            // The Eitr is taken when charging, not when firing. A burst that releases no
            // projectile keeps the charge.
            Iluminado.Cobrar(player, custo);
            carregada = true;

            // Grava no ZDO os niveis das esferas e a hora em que a magia carregou.
            GravarEsferas(player, true);

            StatusEffect se = player.GetSEMan().AddStatusEffect(hashCarregada, true);
            // Icone da magia no efeito de carregada.
            if (se != null) se.m_icon = IconesVetor.Pegar("juizo", 1.8f) ?? Icone.Arvore;
            player.Message(MessageHud.MessageType.Center, Idioma.T("magia.juizo.carregada",
                ("magia", nome)));
        }

        // Inicio do disparo: o tiro vira a magia se ela esta carregada e a arma tem essencia.
        internal static void AoComecarDisparo(Attack ataque)
        {
            // The shot counts as the spell only if it is charged, the attacker is local and the
            // weapon has an essence.
            NesteDisparo = carregada && Efeitos.EhLocal(ataque.m_character)
                           && EssenciaDoMago.DoItem(ataque.m_weapon) != null;
            // This is reset for each burst. Marcar sets it when a projectile of this burst is
            // marked.
            marcouProjetil = false;
        }

        // Fim do disparo. Se nenhum projetil saiu, o golpe falhou, e a magia fica para a
        // proxima tentativa. Senao ela descarrega e a recarga comeca.
        internal static void AoTerminarDisparo()
        {
            if (!NesteDisparo) return;

            NesteDisparo = false;
            // If no projectile was marked, the charge and the spheres stay as they are.
            if (!marcouProjetil) return;

            carregada = false;
            // The cooldown counts from the release, whether the shot hits or not.
            prontaEm = Time.time + Plugin.RecargaDoJuizo.Value;
            Player local = Player.m_localPlayer;
            if (local != null)
            {
                local.GetSEMan().RemoveStatusEffect(hashCarregada);
                GravarEsferas(local, false);
            }
        }

        // Descarrega a magia e apaga as esferas.
        internal static void Esquecer(Player player)
        {
            carregada = false;
            NesteDisparo = false;
            GravarEsferas(player, false);
        }

        // Um nível por elemento dominado, 3 bits cada, de 1 a 7. Sem nenhum, vale 1.
        private static int Niveis(Player player)
        {
            // Each owned element takes 3 bits at position 3*i. Element 0 at level 2 and element 2
            // at level 5 give 2 | (5 << 6) = 322.
            int marca = 0;
            for (int i = 0; i < EssenciaDoMago.Elementos.Count; i++)
            {
                ElementoDaEssencia elemento = EssenciaDoMago.Elementos[i];
                if (EssenciaDoMago.Possui(player, elemento))
                    marca |= Mathf.Clamp(EssenciaDoMago.NivelDoElemento(player, elemento), 1, 7) << (3 * i);
            }
            // Owned levels are clamped to at least 1, and the result is 1 when nothing is owned. A
            // zero mark therefore always means "not charged".
            return marca != 0 ? marca : 1;
        }

        /// <summary>
        /// NivelNaMarca(322, 2) gives 5, and NivelNaMarca(322, 1) gives 0.
        /// </summary>
        internal static int NivelNaMarca(int marca, int elemento) => (marca >> (3 * elemento)) & 7;

        // Grava no ZDO do jogador os niveis das esferas e a hora em que carregou, ou as apaga.
        private static void GravarEsferas(Player player, bool carregou)
        {
            if (player == null || player.m_nview == null || !player.m_nview.IsValid()) return;
            ZDO zdo = player.m_nview.GetZDO();
            if (carregou)
            {
                zdo.Set(ChaveDasEsferas, Niveis(player));
                zdo.Set(ChaveDoInicio, Transformacao.Agora());
            }
            else if (zdo.GetInt(ChaveDasEsferas, 0) != 0)
            {
                zdo.Set(ChaveDasEsferas, 0);
            }
        }

        private static readonly int ChaveDasEsferas = "evlalin_juizo_esferas".GetStableHashCode();
        private static readonly int ChaveDoInicio = "evlalin_juizo_inicio".GetStableHashCode();

        // A marca das esferas no jogador, e quando a magia carregou.
        internal static int LerMarca(Player player, out long inicio)
        {
            inicio = 0;
            if (player == null || player.m_nview == null || !player.m_nview.IsValid()) return 0;
            ZDO zdo = player.m_nview.GetZDO();
            inicio = zdo.GetLong(ChaveDoInicio, 0L);
            return zdo.GetInt(ChaveDasEsferas, 0);
        }

        // Confere a cada meio segundo se a magia segue carregada e acerta os niveis no ZDO.
        internal static void ConferirEsferas(Player player)
        {
            if (Time.time < conferirEm || player.m_nview == null || !player.m_nview.IsValid()) return;
            // The check runs at most every 0.5 s, not every frame.
            conferirEm = Time.time + 0.5f;

            ZDO zdo = player.m_nview.GetZDO();
            int marca = zdo.GetInt(ChaveDasEsferas, 0);

            if (carregada)
            {
                // Trocar de poder ou perder o talento descarrega a magia.
                if (Poderes.Escolhido(player) != Poder.Iluminado || Efeitos.N("juizo_final") <= 0)
                {
                    carregada = false;
                    player.GetSEMan().RemoveStatusEffect(hashCarregada);
                }
            }

            if (!carregada)
            {
                // An uncharged state always leaves the mark at 0 in the ZDO.
                if (marca != 0) zdo.Set(ChaveDasEsferas, 0);
                return;
            }

            int niveis = Niveis(player);
            // This writes only when the levels changed since the last check.
            if (niveis != marca) zdo.Set(ChaveDasEsferas, niveis);
        }

        // --- Dano ------------------------------------------------------------------
        // O dano do raio: uma lanca por elemento dominado, cada uma com a forca do cajado,
        // limitado pelo teto do nivel sobre o golpe normal.
        internal static HitData.DamageTypes Dano(ArmaEspectral arma, Player player,
            HitData.DamageTypes normal, ElementoDaEssencia naMao)
        {
            // Com a Área de Efeito ligada, tira do golpe normal o multiplicador do elemento da mão.
            float naMaoMult = EssenciaDoMago.MultiplicadorDoElemento(naMao);
            // The ">0" test avoids dividing by zero. A multiplier of about 1 changes nothing, so
            // it is skipped.
            if (Plugin.AreaDoJuizo.Value > 0f && naMaoMult > 0f && !Mathf.Approximately(naMaoMult, 1f))
                normal.Modify(1f / naMaoMult);
            // O «blunt» do golpe normal segue no raio.
            HitData.DamageTypes total = new() { m_blunt = normal.m_blunt };
            float forca = ArmasEspectrais.Forca(arma, player);
            foreach (ElementoDaEssencia elemento in EssenciaDoMago.Elementos)
            {
                if (!EssenciaDoMago.Possui(player, elemento)) continue;
                HitData.DamageTypes lanca = elemento.Dano(
                    forca * (1f + Ramos.BonusDaEssencia(player, arma, elemento))
                    * EssenciaDoMago.MultiplicadorDoElemento(elemento));
                lanca.m_fire *= Ramos.MultiplicadorDaQueimadura(player, arma, elemento);
                total.Add(lanca);
            }

            // O dano total do raio fica no teto do nivel sobre o golpe normal.
            float teto = normal.GetTotalDamage() * Teto(Efeitos.N("juizo_final"));
            // With an option of 5, the cap is 3x the normal hit at N1, 4x at N2 and 5x at N3.
            float bruto = total.GetTotalDamage();
            // The damage is only ever scaled down, which keeps the proportions between elements.
            // The bruto > 0 test avoids dividing by zero.
            if (bruto > teto && bruto > 0f) total.Modify(teto / bruto);

            return total;
        }

        private static int Bits(Player player)
        {
            int bits = 0;
            for (int i = 0; i < EssenciaDoMago.Elementos.Count; i++)
            {
                // This records one bit per owned element, without levels, unlike Niveis.
                if (EssenciaDoMago.Possui(player, EssenciaDoMago.Elementos[i])) bits |= 1 << i;
            }
            return bits;
        }

        private static readonly Color Dourado = new Color(1f, 0.85f, 0.45f);

        private static List<Color> Cores(int bits)
        {
            List<Color> cores = new();
            for (int i = 0; i < EssenciaDoMago.Elementos.Count; i++)
            {
                if ((bits & (1 << i)) != 0) cores.Add(EssenciaDoMago.Elementos[i].Cor);
            }
            // Gold is used when no element is owned, so Cores is never empty and the modulo in
            // Pintar is never zero.
            if (cores.Count == 0) cores.Add(Dourado);
            return cores;
        }

        // Marca o projetil com os elementos dominados e o elemento da mao, e veste o tiro.
        internal static void Marcar(Projectile projetil, Player player)
        {
            // This is set before anything else, so a failure while dressing the shot still
            // consumes the charge.
            marcouProjetil = true;

            // This is at least 1 because a 0 in the ZDO means the projectile is not the spell.
            int bits = Mathf.Max(1, Bits(player));
            ProjetilDoJuizo marca = projetil.gameObject.AddComponent<ProjetilDoJuizo>();
            marca.Bits = bits;
            // IndexOf returns -1 when the hand element is not in the list. That case falls back to
            // 0.
            marca.NaMao = Mathf.Max(0, EssenciaDoMago.Elementos.IndexOf(EssenciaDoMago.DoItem(projetil.m_weapon)));

            // Area de efeito do raio, se ligada.
            if (Plugin.AreaDoJuizo.Value > 0f) projetil.m_aoe = Plugin.AreaDoJuizo.Value;
            // Sem os efeitos de acerto do tiro comum.
            projetil.m_hitEffects = new EffectList();

            // A marca vai no ZDO para os outros jogadores vestirem o tiro.
            if (projetil.m_nview != null && projetil.m_nview.IsValid())
                projetil.m_nview.GetZDO().Set(ChaveDoJuizo, bits);
            // The error is caught so a visual failure does not escape from the Setup postfix.
            try
            {
                Vestir(projetil.gameObject, bits);
            }
            catch (Exception erro)
            {
                Plugin.Log.LogError($"Mão do Juízo Final: erro ao vestir o projétil: {erro}");
            }
        }

        // O alcance do acerto: o maior entre a area do projetil e a do raio, quando o raio
        // causa dano em area. Abaixo de 0,5 nao ha area.
        internal static float AreaDoAcerto(Projectile projetil)
        {
            ProjetilDoRaio raio = projetil.GetComponent<ProjetilDoRaio>();
            bool danoEmArea = raio && Plugin.AreaDoRaio.Value > 0f && Plugin.DanoEmAreaDoRaio.Value > 0f;
            // With m_aoe 0 and AreaDoRaio 3 with area damage on, the result is 3. A result of 0.4
            // becomes 0.
            float alcance = Mathf.Max(projetil.m_aoe, danoEmArea ? Plugin.AreaDoRaio.Value : 0f);
            return alcance >= 0.5f ? alcance : 0f;
        }

        // Veste o projetil uma so vez: o cometa, ou so a pintura se o visual estiver desligado.
        internal static void Vestir(GameObject projetil, int bits)
        {
            // JuizoPintado makes the dressing run only once per projectile.
            if (Transformacao.SemTela || projetil.GetComponent<JuizoPintado>() != null) return;
            // Pintar adds JuizoPintado itself, so this path is also guarded from repeating.
            if (!Plugin.VisualDoJuizo.Value) { Pintar(projetil, bits); return; }
            projetil.AddComponent<JuizoPintado>();
            CometaDoJuizo.Vestir(projetil, Cores(bits), Plugin.VisualDoJuizoDiscreto.Value);
        }

        private static void Pintar(GameObject projetil, int bits)
        {
            projetil.AddComponent<JuizoPintado>();
            List<Color> cores = Cores(bits);

            int i = 0;
            foreach (ParticleSystem particulas in projetil.GetComponentsInChildren<ParticleSystem>(true))
            {
                // The colors are cycled. With 3 colors and 5 particle systems the order is 0, 1,
                // 2, 0, 1.
                Color cor = cores[i++ % cores.Count];
                ParticleSystem.MainModule main = particulas.main;
                main.startColor = RaioDaEssencia.Matiz(main.startColor, cor);
                main.startSize = RaioDaEssencia.Vezes(main.startSize, 1.8f);
                RaioDaEssencia.TingirDadosExtras(particulas, cor);
            }

            foreach (Light luz in projetil.GetComponentsInChildren<Light>(true))
            {
                luz.color = Dourado;
                luz.range = Mathf.Max(luz.range, 7f);
                luz.intensity = Mathf.Max(luz.intensity, 3f);
            }

            Rastro(projetil, cores);
        }

        private static Material materialDoRastro;

        // Um `TrailRenderer` com o degrade das essencias, preso ao projetil.
        private static void Rastro(GameObject projetil, List<Color> cores)
        {
            Shader shader = VisualEspectral.ShaderTransparente;
            if (shader == null) return;

            // One material is created and shared by every trail.
            if (materialDoRastro == null)
            {
                materialDoRastro = new Material(shader) { name = "evlalin_juizo_rastro" };
            }

            GameObject ponta = new("evlalin_rastro_juizo");
            // Passing false keeps the child at the projectile's own position.
            ponta.transform.SetParent(projetil.transform, false);
            TrailRenderer faixa = ponta.AddComponent<TrailRenderer>();
            faixa.sharedMaterial = materialDoRastro;
            faixa.time = 0.4f;
            faixa.minVertexDistance = 0.1f;
            faixa.widthMultiplier = 0.4f;
            faixa.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));

            GradientColorKey[] chaves = new GradientColorKey[cores.Count];
            for (int i = 0; i < cores.Count; i++)
            {
                // The keys are spread evenly. Three colors sit at 0, 0.5 and 1, and a single color
                // sits at 0.
                chaves[i] = new GradientColorKey(cores[i], cores.Count == 1 ? 0f : i / (cores.Count - 1f));
            }
            Gradient degrade = new();
            // The trail fades from 0.95 alpha at the head to transparent at the tail.
            degrade.SetKeys(chaves, new[] { new GradientAlphaKey(0.95f, 0f), new GradientAlphaKey(0f, 1f) });
            faixa.colorGradient = degrade;
            faixa.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            faixa.receiveShadows = false;
        }
    }

    // --- Os patches ------------------------------------------------------------------

    // Em volta de cada disparo, liga e desliga a magia.
    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
    internal static class DisparoDoJuizo
    {
        private static void Prefix(Attack __instance) => MaoDoJuizo.AoComecarDisparo(__instance);
        /// <summary>
        /// As a Finalizer, this clears NesteDisparo even when the burst throws.
        /// </summary>
        private static void Finalizer() => MaoDoJuizo.AoTerminarDisparo();
    }

    // Marca cada projetil do jogador local que sai com a magia ligada.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class ProjetilCarregado
    {
        /// <summary>
        /// This runs before normal-priority Setup postfixes, so Marcar has acted by the time they
        /// run.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Postfix(Projectile __instance, Character owner)
        {
            if (MaoDoJuizo.NesteDisparo && owner is Player player && Efeitos.EhLocal(player))
                MaoDoJuizo.Marcar(__instance, player);
        }
    }

    // O visual da Mão do Juízo Final nos projéteis de outros jogadores, lido da marca no ZDO.
    // Se der erro, o visual se desliga nesta sessão.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.FixedUpdate))]
    internal static class JuizoNosOutros
    {
        private static bool desligado;

        private static void Postfix(Projectile __instance)
        {
            // The owner has already dressed the projectile in Marcar. FixedUpdate repeats every
            // physics step, and JuizoPintado keeps the dressing from repeating.
            if (desligado || Transformacao.SemTela || __instance.m_nview == null
                || !__instance.m_nview.IsValid() || __instance.m_nview.IsOwner()) return;
            try
            {
                int bits = __instance.m_nview.GetZDO().GetInt(MaoDoJuizo.ChaveDoJuizo, 0);
                if (bits != 0 && !__instance.TryGetComponent(out JuizoPintado _))
                    MaoDoJuizo.Vestir(__instance.gameObject, bits);
            }
            catch (Exception erro)
            {
                // After one error the patch stops trying, instead of logging on every physics
                // step.
                desligado = true;
                Plugin.Log.LogError($"Visual da Mão do Juízo Final nos outros jogadores desligado nesta sessão: {erro}");
            }
        }
    }

    // Ao nascer, o jogador local começa com a magia descarregada.
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    internal static class JuizoComecaDescarregado
    {
        private static void Postfix(Player __instance)
        {
            // The charge lives in static fields, so it is only reset for the local player.
            if (__instance == Player.m_localPlayer) MaoDoJuizo.Esquecer(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    internal static class EsferasDoJogadorLocal
    {
        private static bool desligado;

        private static void Postfix(Player __instance)
        {
            // The same stop-after-one-error rule applies here, per frame.
            if (desligado || __instance != Player.m_localPlayer) return;
            try
            {
                MaoDoJuizo.ConferirEsferas(__instance);
            }
            catch (Exception erro)
            {
                desligado = true;
                Plugin.Log.LogError($"Esferas da Mão do Juízo Final (jogador local) desligadas nesta sessão: {erro}");
            }
        }
    }
}
