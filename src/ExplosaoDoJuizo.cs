using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    // O impacto da Mão do Juízo Final: o estouro da bola de fogo, recolorido pelos elementos
    // carregados, cercado de colunas de raios coloridos. Tudo vem do estouro do projétil da
    // bola de fogo ou, na falta dele, do prefabe "fx_fireball_staff_explosion".
    internal static class ExplosaoDoJuizo
    {
        internal const string Rpc = "evlalin_Juizo";
        private const float DistanciaVisivel = 80f;

        // Partes do estouro que ficam na base: o som, a fumaça, a luz, a onda de distorção
        // e os estilhaços.
        private static readonly string[] DaBase = { "sfx", "smoke", "Point light", "Distortion Shockwave", "Chunks" };
        // Partes que ficam no fogo de cada elemento: a chama, as faíscas e a onda de choque.
        private static readonly string[] DoElemento = { "fire", "Sparks", "shockwave" };

        private static GameObject moldeBase;
        private static GameObject[] moldes;
        private static bool avisouErro;

        internal static void CriarMoldes()
        {
            GameObject origem = Fonte();
            if (origem == null)
            {
                Plugin.Log.LogWarning("Mão do Juízo Final: a explosão da bola de fogo (fx_fireball_staff_explosion) não existe; o impacto fica só com os raios.");
                return;
            }

            moldeBase = RaioDaEssencia.Molde(origem, "evlalin_JuizoExplosao");
            if (moldeBase != null)
            {
                Manter(moldeBase, DaBase);
                FaiscasBrancas(moldeBase);
            }

            // Indexed like the element bits. An entry stays null when its template could not be
            // made, and Explodir skips nulls.
            moldes = new GameObject[EssenciaDoMago.Elementos.Count];
            for (int e = 0; e < moldes.Length; e++)
            {
                ElementoDaEssencia el = EssenciaDoMago.Elementos[e];
                GameObject molde = RaioDaEssencia.Molde(origem, "evlalin_JuizoFogo_" + el.Id);
                if (molde == null)
                {
                    continue;
                }
                Manter(molde, DoElemento);
                // O emissor da raiz não emite: só as partes que ficaram.
                ParticleSystem chama = molde.GetComponent<ParticleSystem>();
                if (chama != null)
                {
                    var em = chama.emission;
                    em.enabled = false;
                }
                Pintar(molde, el.Cor);
                moldes[e] = molde;
            }

            // Child names are logged because DaBase and DoElemento keep parts by exact name.
            List<string> partes = new List<string>();
            foreach (Transform c in origem.transform)
            {
                partes.Add(c.name);
            }
            Plugin.Log.LogInfo("Mão do Juízo Final: explosão colorida pronta a partir de " + origem.name + " (partes: " + string.Join(", ", partes) + ").");
        }

        // O primeiro estouro com partículas do impacto da bola de fogo; na falta dele,
        // o prefabe da explosão pelo nome.
        private static GameObject Fonte()
        {
            GameObject obj = EssenciaDoMago.ProjetilDoItem("StaffFireball");
            Projectile bola = obj != null ? obj.GetComponent<Projectile>() : null;
            if (bola != null && bola.m_hitEffects != null && bola.m_hitEffects.m_effectPrefabs != null)
            {
                foreach (EffectList.EffectData efeito in bola.m_hitEffects.m_effectPrefabs)
                {
                    // The true argument also counts particle systems on inactive children.
                    if (efeito != null && efeito.m_prefab != null && efeito.m_prefab.GetComponentInChildren<ParticleSystem>(true) != null)
                    {
                        return efeito.m_prefab;
                    }
                }
            }
            return Jotunn.Managers.PrefabManager.Instance.GetPrefab("fx_fireball_staff_explosion");
        }

        // Fica só o que está na lista; os outros filhos do molde somem.
        private static void Manter(GameObject molde, string[] nomes)
        {
            // Children are walked from the end because DestroyImmediate removes each one at once
            // and shifts the later indices down; a forward walk would skip the child after every
            // removal.
            for (int i = molde.transform.childCount - 1; i >= 0; i--)
            {
                Transform filho = molde.transform.GetChild(i);
                if (!nomes.Contains(filho.name))
                {
                    Object.DestroyImmediate(filho.gameObject);
                }
            }
        }

        // O clarão da base fica branco: as cores da curva de vida viram branco e o alfa
        // fica como veio.
        private static void FaiscasBrancas(GameObject molde)
        {
            // Only the root system is whitened; the children keep their colors.
            ParticleSystem principal = molde.GetComponent<ParticleSystem>();
            if (principal == null)
            {
                return;
            }
            var colorOverLifetime = principal.colorOverLifetime;
            if (!colorOverLifetime.enabled)
            {
                return;
            }
            ParticleSystem.MinMaxGradient cores = colorOverLifetime.color;
            if (cores.mode != ParticleSystemGradientMode.Gradient || cores.gradient == null)
            {
                return;
            }
            Gradient original = cores.gradient;
            // colorKeys returns a copy, so the edited keys must be put into a new gradient and
            // assigned back.
            GradientColorKey[] pontos = original.colorKeys;
            for (int i = 0; i < pontos.Length; i++)
            {
                pontos[i].color = Color.white;
            }
            // The blend mode of the original gradient is kept.
            Gradient neutro = new Gradient { mode = original.mode };
            neutro.SetKeys(pontos, original.alphaKeys);
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(neutro);
        }

        // Recolore a chama, as faíscas (um pouco clareadas) e os materiais da onda de choque.
        private static void Pintar(GameObject molde, Color cor)
        {
            foreach (ParticleSystem sistema in molde.GetComponentsInChildren<ParticleSystem>(true))
            {
                switch (sistema.gameObject.name)
                {
                    case "fire":
                        RaioDaEssencia.TingirDadosExtras(sistema, cor);
                        break;
                    case "Sparks":
                        var main = sistema.main;
                        // Sparks are pushed 30% toward white. For example, red (1, 0, 0) becomes
                        // (1, 0.3, 0.3).
                        main.startColor = RaioDaEssencia.Matiz(main.startColor, Color.Lerp(cor, Color.white, 0.3f));
                        break;
                    case "shockwave":
                        RaioDaEssencia.TingirMateriais(sistema.GetComponent<ParticleSystemRenderer>(), cor);
                        break;
                }
            }
        }

        // Manda o impacto a todos: o ponto, os elementos carregados (em bits), a área de
        // dano do acerto e o elemento na mão.
        internal static void Avisar(Vector3 ponto, int bits, float area, int naMao)
        {
            // Argument order must match the Register<Vector3, int, float, int> call in
            // RegistrarRpcDoJuizo, or the handler will not receive these values. When no routed
            // RPC instance exists yet, nothing is sent.
            ZRoutedRpc.instance?.InvokeRoutedRPC(0L, Rpc, ponto, bits, area, naMao);
        }

        internal static void RPC_Explosao(long remetente, Vector3 ponto, int bits, float area, int naMao)
        {
            if (Transformacao.SemTela)
            {
                return;
            }
            // Quem está longe do ponto não vê nada.
            Vector3 olho = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position
                : GameCamera.instance != null ? GameCamera.instance.transform.position
                : ponto;
            if (Vector3.Distance(olho, ponto) > DistanciaVisivel)
            {
                return;
            }

            try
            {
                if (!Plugin.VisualDoJuizo.Value)
                {
                    ComoAntes(ponto, naMao);
                    return;
                }

                List<int> elementos = new List<int>();
                for (int e = 0; e < EssenciaDoMago.Elementos.Count; e++)
                {
                    // Bit e selects element index e; bits at or above Elementos.Count are ignored.
                    // For example, bits 0b101 selects elements 0 and 2.
                    if ((bits & (1 << e)) != 0)
                    {
                        elementos.Add(e);
                    }
                }
                if (elementos.Count == 0)
                {
                    // An empty mask falls back to the element in hand, clamped so an out-of-range
                    // naMao still picks a valid index. This guarantees the list is never empty.
                    elementos.Add(Mathf.Clamp(naMao, 0, EssenciaDoMago.Elementos.Count - 1));
                }

                bool discreto = Plugin.VisualDoJuizoDiscreto.Value;
                // A explosão cresce com a área de dano: um terço dela, entre 0,4 e 2,5.
                float escala = area > 0.5f ? Mathf.Clamp(area / 3f, 0.4f, 2.5f) : 0.4f;
                Explodir(ponto, elementos, escala, discreto);
                // The columns use the area itself as their radius, or 1.5 when the area is 0.5 or
                // less.
                Raios(ponto, elementos, area > 0.5f ? area : 1.5f, discreto);
            }
            catch (System.Exception e)
            {
                // Only the first drawing error is logged; later ones are dropped so repeated
                // impacts do not flood the log.
                if (!avisouErro)
                {
                    avisouErro = true;
                    Plugin.Log.LogError($"Mão do Juízo Final: erro ao desenhar o impacto: {e}");
                }
            }
        }

        private static void Explodir(Vector3 ponto, List<int> elementos, float escala, bool discreto)
        {
            Color[] cores = elementos.Select(i => EssenciaDoMago.Elementos[i].Cor).ToArray();

            // A base: o som, a fumaça, o clarão e os estilhaços da bola de fogo comum.
            if (moldeBase != null)
            {
                GameObject efeito = Object.Instantiate(moldeBase, ponto, Quaternion.identity);
                if (escala != 1f)
                {
                    Escalar(efeito, escala);
                }
                // A luz do clarão roda pelas cores dos elementos que estouraram.
                efeito.AddComponent<LuzDoJuizo>().Cores = cores;
            }

            if (moldes == null)
            {
                return;
            }
            // Cada fogo emite uma parte, para que juntos somem o mesmo; o discreto, a metade.
            float cada = (discreto ? 0.5f : 1f) / elementos.Count;
            for (int g = 0; g < elementos.Count; g++)
            {
                GameObject molde = moldes[elementos[g]];
                if (molde == null)
                {
                    continue;
                }
                GameObject efeito = Object.Instantiate(molde, ponto, Quaternion.identity);
                foreach (ParticleSystem sistema in efeito.GetComponentsInChildren<ParticleSystem>(true))
                {
                    // The root emitter was already disabled in the template, so only its children
                    // are adjusted.
                    if (sistema.gameObject != efeito)
                    {
                        if (sistema.gameObject.name == "shockwave")
                        {
                            // As ondas dos elementos seguintes saem um pouco menores e um
                            // instante depois.
                            if (g > 0)
                            {
                                // The system already started when it was instantiated. Stopping
                                // with clear and playing again makes the new delay and size apply
                                // from the start. For g = 2, the size is multiplied by 0.84 and
                                // the delay is 0.08 s.
                                sistema.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                                var onda = sistema.main;
                                onda.startSize = RaioDaEssencia.Vezes(onda.startSize, 1f - 0.08f * g);
                                onda.startDelay = 0.04f * g;
                                sistema.Play(false);
                            }
                        }
                        else
                        {
                            RaioDaEssencia.Menos(sistema, cada);
                        }
                    }
                }
                // Scaling comes after the per-element shrink, so the two multiply. With escala 2,
                // the third wave's size ends at 2 × 0.84.
                if (escala != 1f)
                {
                    Escalar(efeito, escala);
                }
            }
        }

        private static void Escalar(GameObject efeito, float fator)
        {
            foreach (ParticleSystem sistema in efeito.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = sistema.main;
                main.startSize = RaioDaEssencia.Vezes(main.startSize, fator);
                main.startSpeed = RaioDaEssencia.Vezes(main.startSpeed, fator);
                // A forma de emissão cresce junto.
                var forma = sistema.shape;
                if (forma.enabled)
                {
                    forma.radius *= fator;
                }
            }
            foreach (Light cadaLuz in efeito.GetComponentsInChildren<Light>(true))
            {
                cadaLuz.range *= fator;
            }
        }

        // As colunas de raios caem em volta do ponto, a cerca de um raio de distância.
        private static void Raios(Vector3 ponto, List<int> elementos, float raio, bool discreto)
        {
            int camadas = elementos.Count;
            // O discreto usa menos colunas.
            int colunas = discreto ? Mathf.Max(5, 2 * camadas) : Mathf.Clamp(3 * camadas, 8, 15);

            GameObject marco = new GameObject("evlalin_juizo_raios");
            marco.transform.position = ponto;
            // The columns and sparks are children of marco and vanish with it. A column lasts at
            // most 0.12 + 0.52 s, well inside the 3 s.
            Object.Destroy(marco, 3f);

            // A single spark system is shared by every column.
            ParticleSystem faiscas = PecasVisuais.Particulas("juizo_raios_faiscas", marco.transform, PecasDoJuizo.Particula, 120, 0f, 0f, false);

            float deslocamento = Random.value * Mathf.PI * 2f;
            for (int i = 0; i < colunas; i++)
            {
                // Colors repeat through the loaded elements. camadas is at least 1 because
                // RPC_Explosao never passes an empty list.
                Color cor = EssenciaDoMago.Elementos[elementos[i % camadas]].Cor;
                // The columns are evenly spaced from a random starting angle, each jittered by up
                // to 0.22 rad.
                float angulo = deslocamento + i * Mathf.PI * 2f / colunas + Random.Range(-0.22f, 0.22f);
                float distancia = raio * Random.Range(0.65f, 1.05f);
                Vector3 destino = ponto + new Vector3(Mathf.Cos(angulo) * distancia, 0f, Mathf.Sin(angulo) * distancia);
                // A maioria desce ao chão; se o chão estiver muito abaixo, para pouco abaixo
                // do ponto. As outras terminam no ar, acima dele.
                if (Random.value < 0.7f)
                {
                    // Without a ZoneSystem, the ground is assumed to be 1.2 below the point.
                    float chao = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(destino) : ponto.y - 1.2f;
                    // For example, with the point at y = 10 and the ground at 6, the gap of 4
                    // exceeds 2.5, so the column ends between 9 and 9.6.
                    destino.y = ponto.y - chao > 2.5f ? ponto.y - Random.Range(0.4f, 1f) : chao + 0.05f;
                }
                else
                {
                    destino.y = ponto.y + Random.Range(0.3f, 1.6f);
                }
                RaioColorido.Criar(marco.transform, ponto, destino, cor, Random.Range(0f, 0.12f), Random.Range(0.32f, 0.52f), faiscas);
            }
        }

        // Com o visual do Juízo desligado, sai o estouro do elemento na mão: o relâmpago
        // mostra o raio local; os outros, os efeitos de impacto do projétil do item.
        private static void ComoAntes(Vector3 ponto, int naMao)
        {
            if (naMao < 0 || naMao >= EssenciaDoMago.Elementos.Count)
            {
                return;
            }
            ElementoDaEssencia el = EssenciaDoMago.Elementos[naMao];
            if (el.Id == "relampago")
            {
                RaioDaEssencia.MostrarLocal(ponto);
                return;
            }
            GameObject obj = EssenciaDoMago.ProjetilDoItem(el.Prefab);
            Projectile proj = obj != null ? obj.GetComponent<Projectile>() : null;
            if (proj == null || proj.m_hitEffects == null || proj.m_hitEffects.m_effectPrefabs == null)
            {
                return;
            }
            foreach (EffectList.EffectData efeito in proj.m_hitEffects.m_effectPrefabs)
            {
                if (efeito != null && efeito.m_prefab != null && efeito.m_enabled)
                {
                    // The flag is on only for this one Instantiate. The finally turns it off even
                    // if Instantiate throws, so later instantiations elsewhere are unaffected.
                    ZNetView.m_forceDisableInit = true;
                    GameObject instancia;
                    try
                    {
                        instancia = Object.Instantiate(efeito.m_prefab, ponto, Quaternion.identity);
                    }
                    finally
                    {
                        ZNetView.m_forceDisableInit = false;
                    }
                    // Effect copies are removed after 8 s.
                    Object.Destroy(instancia, 8f);
                }
            }
        }
    }

    // A luz do clarão: um instante de branco e depois roda pelas cores dos elementos.
    internal sealed class LuzDoJuizo : MonoBehaviour
    {
        internal Color[] Cores;
        private Light[] luzes;
        private float tempo;

        private void Start()
        {
            // Cores is assigned right after AddComponent, before Start runs, so the first Update
            // already has the colors.
            luzes = GetComponentsInChildren<Light>(true);
        }

        private void Update()
        {
            if (luzes == null || Cores == null || Cores.Length == 0)
            {
                return;
            }
            tempo += Time.deltaTime;
            // Um instante de branco antes da primeira cor.
            Color cor = tempo < 0.1f ? Color.white : PecasDoJuizo.Ciclo(tempo * 9f, Cores);
            foreach (Light luz in luzes)
            {
                if (luz != null)
                {
                    luz.color = cor;
                }
            }
        }
    }

    // Um raio colorido que desce do ponto do impacto até o destino num instante, treme a
    // cada passo, solta um galho do meio para o lado e apaga piscando; ao chegar, solta
    // faíscas na cor do miolo.
    internal sealed class RaioColorido : MonoBehaviour
    {
        private const int Pontos = 10;
        private const float Gota = 0.06f;
        private const float BrancoNoMiolo = 0.75f;

        private LineRenderer halo;
        private LineRenderer miolo;
        private LineRenderer garfo;
        private Vector3 de;
        private Vector3 para;
        private Vector3 meio;
        private Vector3 lado;
        private Color cor;
        private Color corDoMiolo;
        private float atraso;
        private float duracao;
        private float relogio;
        private int passoVisto = -1;
        private int semente;
        private bool faiscou;
        private bool garfoPronto;
        private ParticleSystem faiscas;

        internal static void Criar(Transform pai, Vector3 de, Vector3 para, Color cor, float atraso, float duracao, ParticleSystem faiscas)
        {
            RaioColorido raio = PecasVisuais.Objeto("juizo_raio", pai).AddComponent<RaioColorido>();
            raio.de = de;
            raio.para = para;
            raio.cor = cor;
            raio.corDoMiolo = Color.Lerp(cor, Color.white, BrancoNoMiolo);
            raio.atraso = atraso;
            raio.duracao = duracao;
            raio.faiscas = faiscas;
            raio.semente = Random.Range(1, 0x3fffffff);
            raio.meio = Vector3.Lerp(de, para, Random.Range(0.45f, 0.65f));
            float afastamento = Vector3.Distance(de, para) * 0.35f;
            raio.lado = raio.meio + new Vector3(Random.Range(-afastamento, afastamento), Random.Range(-0.6f, 0.6f), Random.Range(-afastamento, afastamento));
            // The end of the branch never goes below the lower of the two bolt endpoints.
            raio.lado.y = Mathf.Max(raio.lado.y, Mathf.Min(de.y, para.y));
            raio.halo = PecasVisuais.Linha("halo", raio.transform, PecasDoJuizo.Linha, 0.12f, Pontos, false);
            raio.miolo = PecasVisuais.Linha("miolo", raio.transform, PecasDoJuizo.Linha, 0.04f, Pontos, false);
            raio.garfo = PecasVisuais.Linha("garfo", raio.transform, PecasDoJuizo.Linha, 0.07f, 6, false);
            Encher(raio.halo, de);
            Encher(raio.miolo, de);
            Encher(raio.garfo, raio.meio);
            // The lines start hidden and collapsed onto one point until Update draws them.
            raio.halo.enabled = false;
            raio.miolo.enabled = false;
            raio.garfo.enabled = false;
        }

        private static void Encher(LineRenderer linha, Vector3 ponto)
        {
            for (int i = 0; i < linha.positionCount; i++)
            {
                linha.SetPosition(i, ponto);
            }
        }

        private void Update()
        {
            relogio += Time.deltaTime;
            float tempo = relogio - atraso;
            if (tempo < 0f)
            {
                return;
            }
            float vida = tempo / duracao;
            if (vida >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // A ponta desce do topo ao destino; depois o traço muda de forma a cada passo.
            float avanco = Mathf.Clamp01(tempo / Gota);
            int passo = (int)(tempo * 20f);
            bool novoPasso = passo != passoVisto;
            if (novoPasso || avanco < 1f)
            {
                Vector3 ponta = Vector3.Lerp(de, para, avanco);
                // Halo and core share a seed so they trace the same shape. The seed changes with
                // each 0.05 s step, about 20 times per second.
                PecasVisuais.Raio(halo, de, ponta, semente + passo * 7919, 0.22f);
                PecasVisuais.Raio(miolo, de, ponta, semente + passo * 7919, 0.22f);
            }
            if (avanco >= 1f && (novoPasso || !garfoPronto))
            {
                PecasVisuais.Raio(garfo, meio, lado, semente + 31 + passo * 104729, 0.3f);
                garfoPronto = true;
            }
            passoVisto = passo;

            // The fade is quadratic. At half of its life the bolt is at 0.75 strength, times a
            // random 0.6 to 1 flicker.
            float pisca = (1f - vida * vida) * Random.Range(0.6f, 1f);
            PecasDoJuizo.CorDaLinha(halo, cor, 0.5f * pisca);
            PecasDoJuizo.CorDaLinha(miolo, corDoMiolo, pisca);
            // The branch shows only after the tip lands and during the first 60% of the life.
            if (avanco >= 1f && vida < 0.6f)
            {
                PecasDoJuizo.CorDaLinha(garfo, cor, 0.45f * pisca);
            }
            else
            {
                garfo.enabled = false;
            }

            // Ao tocar o destino, as faíscas saem dali uma vez só.
            if (!faiscou && avanco >= 1f)
            {
                faiscou = true;
                if (faiscas != null)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        PecasVisuais.Emitir(faiscas, para, new Vector3(Random.Range(-2f, 2f), Random.Range(0f, 2.5f), Random.Range(-2f, 2f)), 0.4f, 0.06f, PecasDoJuizo.ComAlfa(corDoMiolo, 1f), 0f, 0f);
                    }
                }
            }
        }
    }

    // Registra o aviso do impacto assim que o jogo começa.
    [HarmonyPatch(typeof(Game), "Start")]
    internal static class RegistrarRpcDoJuizo
    {
        private static void Postfix()
        {
            ZRoutedRpc.instance.Register<Vector3, int, float, int>(ExplosaoDoJuizo.Rpc, ExplosaoDoJuizo.RPC_Explosao);
        }
    }

    // Quando o projétil do Juízo lançado pelo jogador local acerta algo fora da água,
    // o impacto é avisado a todos.
    [HarmonyPatch(typeof(Projectile), "OnHit")]
    internal static class ImpactoDoJuizo
    {
        private static void Prefix(Projectile __instance, out bool __state)
        {
            // OnHit's previous m_didHit is captured here so the postfix reacts only to the call
            // that first sets it, giving at most one broadcast per projectile.
            __state = __instance.m_didHit;
        }

        private static void Postfix(Projectile __instance, Vector3 hitPoint, bool water, bool __state)
        {
            if (__state || !__instance.m_didHit || water)
            {
                return;
            }
            if (!__instance.TryGetComponent(out ProjetilDoJuizo projetil))
            {
                return;
            }
            Player dono = __instance.m_owner as Player;
            // The object cast tests for a real null, bypassing Unity's overloaded null check. Only
            // the owner's client broadcasts, so each impact is announced once, not once per peer.
            if ((object)dono == null || dono != Player.m_localPlayer)
            {
                return;
            }
            // An exception here would otherwise escape into the game's own OnHit.
            try
            {
                ExplosaoDoJuizo.Avisar(hitPoint, projetil.Bits, MaoDoJuizo.AreaDoAcerto(__instance), projetil.NaMao);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"Mão do Juízo Final: erro ao avisar o impacto: {e}");
            }
        }
    }
}
