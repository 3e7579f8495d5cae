/*
 * Builds and shows the purple lightning visuals and the area shock for the lightning essence
 * projectile. CriarMoldes must run first. It copies flight values from the ice staff projectile
 * and builds a tinted spark template and a scaled-down stomp template, and later Mostrar calls
 * instantiate these. When the local player's projectile is set up, the Setup patch calls Preparar,
 * which applies those values, tags the ZDO and paints the projectile; other clients see the tag in
 * the FixedUpdate patch and paint their copy. On the first hit, the OnHit patch calls Acertou,
 * which sends a routed RPC so receivers near the point spawn the spark or shock, then applies the
 * area damage.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos
{
    internal static class RaioDaEssencia
    {
        /// <summary>
        /// Name under which RPC_Raio is registered in Game.Start and invoked by Avisar, so sender
        /// and receiver must share this exact string.
        /// </summary>
        internal const string Rpc = "evlalin_RaioRoxo";

        /// <summary>
        /// Event kinds sent as the first RPC argument; RPC_Raio switches on them and draws nothing
        /// for any other value.
        /// </summary>
        private const int Acerto = 0;
        private const int AcertoComChoque = 1;
        private const int Salto = 2;

        internal static readonly Color Roxo = new Color(0.62f, 0.28f, 1f);
        /// <summary>
        /// ZDO key that Preparar sets to true on the owner's projectile; RaioRoxoNosOutros reads it
        /// on other clients to decide which projectiles to paint.
        /// </summary>
        internal static readonly int ChaveDoRaio = StringExtensionMethods.GetStableHashCode("evlalin_raio");

        // Distância até a qual o raio ainda aparece.
        private const float DistanciaVisivel = 80f;
        // Escala do choque do fx_eikthyr_stomp.
        private const float EscalaDoChoque = 0.3f;
        // Tamanho da onda do choque por metro de área.
        private const float EsferaPorMetro = 2.2f;

        // Voo padrão, substituído pelo do gelo quando ele existe.
        private static float vooTtl = 6f;
        private static float vooGravidade = 1f;

        // Propriedades de cor tingidas nos materiais.
        private static readonly string[] PropriedadesDeCor = { "_Color", "_TintColor", "_EmissionColor", "_EmisColor" };
        /// <summary>
        /// Templates filled by CriarMoldes; each stays null when its source prefab is missing, and
        /// Mostrar then spawns nothing for it.
        /// </summary>
        private static GameObject moldeDaFaisca;
        private static GameObject moldeDoChoque;
        /// <summary>
        /// Trail material shared by every painted projectile, created on the first Pintar call that
        /// finds the transparent shader.
        /// </summary>
        private static Material materialDoRastro;
        /// <summary>
        /// Drag has no default of its own: it stays 0 unless the ice projectile is found, while ttl
        /// and gravity keep 6 and 1.
        /// </summary>
        private static float vooArrasto;

        /// <summary>
        /// Must run before any projectile is prepared or any hit is shown, because Preparar,
        /// RPC_Raio and MostrarLocal read the values and templates it fills.
        /// </summary>
        internal static void CriarMoldes()
        {
            Projectile gelo = ProjetilDe("StaffIceShards");
            Projectile tempestade = ProjetilDe("StaffLightning");

            if (gelo != null)
            {
                vooTtl = gelo.m_ttl;
                vooGravidade = gelo.m_gravity;
                vooArrasto = gelo.m_drag;
            }
            // Logs the lightning staff's own ttl and gravity (0 when that staff is missing) next
            // to the values actually used.
            Plugin.Log.LogInfo($"Essência de Relâmpago: voo de {(tempestade != null ? tempestade.m_ttl : 0):0.##} s, gravidade {(tempestade != null ? tempestade.m_gravity : 0):0.##} → "
                     + $"{vooTtl:0.##} s, gravidade {vooGravidade:0.##} ({(gelo != null ? "o do gelo" : "gelo não encontrado; valores padrão")}).");

            // A faísca é o efeito de acerto do cajado de relâmpago.
            EffectList.EffectData[] faisca = tempestade != null ? tempestade.m_hitEffects?.m_effectPrefabs : null;
            // Takes the first hit effect of the lightning staff, and falls back to the named
            // prefab when that list is null or empty.
            moldeDaFaisca = Molde(
                faisca != null && faisca.Length > 0 ? faisca[0].m_prefab : PrefabManager.Instance.GetPrefab("fx_lightningstaffprojectile_hit"),
                "evlalin_FaiscaDoRaio");
            if (moldeDaFaisca != null)
            {
                // The spark is tinted three ways: VisualEspectral.Pintar, then tinted copies of
                // its materials, then any color-mode custom particle data.
                VisualEspectral.Pintar(moldeDaFaisca, Roxo);
                TingirMateriais(moldeDaFaisca, Roxo);
                TingirDadosExtras(moldeDaFaisca, Roxo);
            }

            // O choque é o fx_eikthyr_stomp a 30%.
            moldeDoChoque = Molde(PrefabManager.Instance.GetPrefab("fx_eikthyr_stomp"), "evlalin_ChoqueDoRaio");
            if (moldeDoChoque != null)
            {
                // Scaling is done once on the template, so each spawned shock already has the
                // reduced size, light, shake and volume.
                PrepararChoque(moldeDoChoque);
            }

            Plugin.Log.LogInfo("Essência de Relâmpago: faísca " + (moldeDaFaisca != null ? "pronta" : "não criada")
                     + ", choque " + (moldeDoChoque != null ? "pronto (fx_eikthyr_stomp a 30%)" : "não criado (fx_eikthyr_stomp não existe)") + ".");
        }

        /// <summary>
        /// Returns null when the item's projectile prefab or its Projectile component is missing.
        /// </summary>
        private static Projectile ProjetilDe(string item)
        {
            GameObject fonte = EssenciaDoMago.ProjetilDoItem(item);
            return fonte != null ? fonte.GetComponent<Projectile>() : null;
        }

        // Cópia do prefab sem sincronia de rede, pronta para ser tingida.
        internal static GameObject Molde(GameObject fonte, string nome)
        {
            if (fonte == null)
            {
                return null;
            }
            // A failed clone is returned as null, so callers only need one null check.
            GameObject molde = PrefabManager.Instance.CreateClonedPrefab(nome, fonte);
            if (molde == null)
            {
                return null;
            }
            // Network sync components are destroyed in every child, including inactive ones:
            // ZSyncTransform first, then ZNetView.
            foreach (ZSyncTransform t in molde.GetComponentsInChildren<ZSyncTransform>(true))
            {
                UnityEngine.Object.DestroyImmediate(t);
            }
            foreach (ZNetView n in molde.GetComponentsInChildren<ZNetView>(true))
            {
                UnityEngine.Object.DestroyImmediate(n);
            }
            // Sem autodestruição própria, a cópia some em cinco segundos.
            if (molde.GetComponentInChildren<TimedDestruction>(true) == null)
            {
                // Added on the root with a 5 s timeout, so each spawned copy is removed even when
                // the source prefab had no timer.
                TimedDestruction tempo = molde.AddComponent<TimedDestruction>();
                tempo.m_timeout = 5f;
                tempo.m_triggerOnAwake = true;
            }
            return molde;
        }

        /// <summary>
        /// Shrinks the stomp template in place to EscalaDoChoque (0.3). This covers particle size,
        /// speed, gravity and shape radius, light range, camera shake and sound volume.
        /// </summary>
        private static void PrepararChoque(GameObject choque)
        {
            // Cada sistema fica a 30%; os elétricos ficam roxos, os outros emitem menos.
            foreach (ParticleSystem sistema in choque.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = sistema.main;
                ParticleSystemRenderer render = sistema.GetComponent<ParticleSystemRenderer>();
                // Example: a visible system with start size 2 becomes 0.6, while one whose render
                // mode is None becomes 2 × 0.6 = 1.2.
                bool semRenderizacao = render != null && render.renderMode == ParticleSystemRenderMode.None;
                // Sistemas sem renderização ficam com o dobro da escala.
                main.startSize = Vezes(main.startSize, semRenderizacao ? EscalaDoChoque * 2f : EscalaDoChoque);
                main.startSpeed = Vezes(main.startSpeed, EscalaDoChoque);
                main.gravityModifier = Vezes(main.gravityModifier, EscalaDoChoque);
                ParticleSystem.ShapeModule shape = sistema.shape;
                if (shape.enabled)
                {
                    // Only enabled shapes are scaled; a disabled shape keeps its radius.
                    shape.radius *= EscalaDoChoque;
                }
                // Electric systems keep their particle count and get the purple color, tinted
                // material copies and tinted custom data. The rest keep their color but emit 30%
                // as much through Menos.
                if (Eletrico(sistema))
                {
                    main.startColor = Matiz(main.startColor, Roxo);
                    TingirMateriais(sistema.GetComponent<ParticleSystemRenderer>(), Roxo);
                    TingirDadosExtras(sistema, Roxo);
                }
                else
                {
                    Menos(sistema, EscalaDoChoque);
                }
            }
            foreach (Light luz in choque.GetComponentsInChildren<Light>(true))
            {
                luz.color = Roxo;
                // Each light turns purple and keeps 30% of its range, e.g. 10 m becomes 3 m.
                luz.range *= EscalaDoChoque;
            }
            // Tremor e som mais fracos que os do original.
            foreach (CamShaker tremor in choque.GetComponentsInChildren<CamShaker>(true))
            {
                // Example: strength 1 becomes 0.15 and range 20 becomes 5.
                tremor.m_strength *= 0.15f;
                tremor.m_range *= 0.25f;
            }
            foreach (ZSFX som in choque.GetComponentsInChildren<ZSFX>(true))
            {
                // Both volume bounds drop to 45%, e.g. 0.8 to 1.0 becomes 0.36 to 0.45.
                som.m_minVol *= 0.45f;
                som.m_maxVol *= 0.45f;
            }
        }

        // Sistemas de brilho elétrico, reconhecidos pelo nome do material.
        private static bool Eletrico(ParticleSystem sistema)
        {
            // Matches a substring of the lower-cased shared material name, so "Lightning" or
            // "Shockwave" counts. A renderer without a material never counts.
            ParticleSystemRenderer render = sistema.GetComponent<ParticleSystemRenderer>();
            Material material = render != null ? render.sharedMaterial : null;
            if (material == null)
            {
                return false;
            }
            string nome = material.name.ToLowerInvariant();
            return nome.Contains("light") || nome.Contains("shock") || nome.Contains("wave");
        }

        // O orbe no mesmo roxo da faísca.
        internal static void PintarOrbe(GameObject orbe)
        {
            // Unlike the spark, the orb's materials are not copied and tinted here; only
            // VisualEspectral.Pintar and the custom data apply.
            VisualEspectral.Pintar(orbe, Roxo);
            TingirDadosExtras(orbe, Roxo);
        }

        /// <summary>
        /// Runs for the local player's lightning projectile after Setup. It adds ProjetilDoRaio,
        /// which ChoqueDoRaio requires before it handles a hit.
        /// </summary>
        internal static void Preparar(Projectile projetil)
        {
            projetil.m_ttl = vooTtl;
            projetil.m_gravity = vooGravidade;
            projetil.m_drag = vooArrasto;
            projetil.gameObject.AddComponent<ProjetilDoRaio>();
            // Sem os efeitos de acerto originais.
            projetil.m_hitEffects = new EffectList();
            // Marca o projétil para os outros jogadores o pintarem.
            if (projetil.m_nview != null && projetil.m_nview.IsValid())
            {
                // The flag is written only while the network view is valid; without it the
                // projectile is still painted here but not on other clients.
                projetil.m_nview.GetZDO().Set(ChaveDoRaio, true);
            }
            Pintar(projetil.gameObject);
        }

        // Pinta o projétil de roxo e lhe dá um rastro, uma vez só.
        internal static void Pintar(GameObject projetil)
        {
            // Returns early without a screen, or when RaioPintado or JuizoPintado is already
            // present. This keeps repeated calls from FixedUpdate from stacking trails or growing
            // sizes again.
            if (Transformacao.SemTela || projetil.GetComponent<RaioPintado>() != null || projetil.GetComponent<JuizoPintado>() != null)
            {
                return;
            }
            projetil.AddComponent<RaioPintado>();
            foreach (ParticleSystem sistema in projetil.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = sistema.main;
                main.startColor = Matiz(main.startColor, Roxo);
                // Start size grows by 1.6 on each pass, e.g. 0.5 becomes 0.8, which is why the
                // marker is added before this loop.
                main.startSize = Vezes(main.startSize, 1.6f);
                TingirDadosExtras(sistema, Roxo);
            }
            foreach (Light luz in projetil.GetComponentsInChildren<Light>(true))
            {
                luz.color = Roxo;
                // Lights only get larger: range at least 5 and intensity at least 2.5, and higher
                // values are kept.
                luz.range = Mathf.Max(luz.range, 5f);
                luz.intensity = Mathf.Max(luz.intensity, 2.5f);
            }
            Shader transparente = VisualEspectral.ShaderTransparente;
            if (transparente == null)
            {
                // Without the transparent shader the colors stay, but no trail is added.
                return;
            }
            if (materialDoRastro == null)
            {
                materialDoRastro = new Material(transparente) { name = "evlalin_raio_rastro" };
            }
            GameObject objetoDoRastro = new GameObject("evlalin_rastro_raio");
            // Parented with worldPositionStays false, so the trail sits at the projectile's origin
            // and follows it.
            objetoDoRastro.transform.SetParent(projetil.transform, false);
            TrailRenderer rastro = objetoDoRastro.AddComponent<TrailRenderer>();
            rastro.sharedMaterial = materialDoRastro;
            rastro.time = 0.25f;
            rastro.minVertexDistance = 0.1f;
            rastro.widthMultiplier = 0.22f;
            // Width tapers from the full 0.22 at the head to 0 at the tail, and alpha fades from
            // 0.9 to 0 over the 0.25 s trail.
            rastro.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            Gradient degrade = new Gradient();
            degrade.SetKeys(
                new[] { new GradientColorKey(Roxo, 0f), new GradientColorKey(Roxo, 1f) },
                new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) });
            rastro.colorGradient = degrade;
            rastro.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rastro.receiveShadows = false;
        }

        // Avisa o acerto a todos e aplica o dano em área em volta do ponto.
        internal static void Acertou(Projectile projetil, Player player, Vector3 ponto, Collider colisor)
        {
            // Area damage needs both settings above zero; e.g. 25% gives fracao 0.25. If either is
            // 0, the hit only sends its notice.
            float area = Plugin.AreaDoRaio.Value;
            float fracao = Plugin.DanoEmAreaDoRaio.Value / 100f;
            bool emArea = area > 0f && fracao > 0f;
            // O projétil do Juízo não avisa o acerto.
            if (!projetil.gameObject.TryGetComponent(out ProjetilDoJuizo _))
            {
                // The notice is sent before the area check so the spark shows even with area
                // damage off; AcertoComChoque also asks receivers to show the shock.
                Avisar(emArea ? AcertoComChoque : Acerto, ponto, ponto);
            }
            if (!emArea)
            {
                return;
            }
            // Targets already struck by the projectile itself are collected first, so the area
            // pass skips them.
            HashSet<Character> ferido = FeridosPeloDisparo(projetil, ponto, colisor);
            HitData.DamageTypes danoDoAcerto = projetil.m_damage;
            danoDoAcerto.Modify(fracao);
            int atingidosPelaArea = 0;
            // Each nearby character not already hit gets its own HitData at its center, aimed from
            // the impact point, with the local player as attacker.
            foreach (Character alvo in EfeitosDosRamos.Perto(ponto, area))
            {
                if (ferido.Contains(alvo))
                {
                    continue;
                }
                HitData golpe = new HitData();
                golpe.m_damage = danoDoAcerto;
                golpe.m_point = alvo.GetCenterPoint();
                golpe.m_dir = (alvo.GetCenterPoint() - ponto).normalized;
                golpe.m_ranged = true;
                golpe.m_skill = Skills.SkillType.ElementalMagic;
                golpe.m_hitType = HitData.HitType.PlayerHit;
                golpe.SetAttacker(player);
                // The damage call is wrapped in GolpeDosRamos.SemEfeitos.
                GolpeDosRamos.SemEfeitos(() => alvo.Damage(golpe));
                atingidosPelaArea++;
            }
            // Se só o dano em área feriu alguém, a habilidade sobe mesmo assim.
            if (atingidosPelaArea > 0 && ferido.Count == 0)
            {
                // Example: a shot lands beside two enemies and hits neither directly, so ferido is
                // empty and atingidosPelaArea is 2. The skill then rises once by
                // m_raiseSkillAmount.
                player.RaiseSkill(Skills.SkillType.ElementalMagic, projetil.m_raiseSkillAmount);
            }
        }

        // Todo alvo que levou o disparo direto (o do colisor e os do AoE genérico).
        private static HashSet<Character> FeridosPeloDisparo(Projectile projetil, Vector3 ponto, Collider colisor)
        {
            HashSet<Character> conjunto = new HashSet<Character>();
            // The character owning the struck collider, if any, is the first entry; the HashSet
            // stores each character once.
            Character epicentro = colisor != null ? colisor.GetComponentInParent<Character>() : null;
            if (epicentro != null)
            {
                conjunto.Add(epicentro);
            }
            if (projetil.m_aoe > 0f)
            {
                // When m_aoe is positive, it also collects every character within that radius,
                // using the projectile's solids mask.
                foreach (Collider colisao in Physics.OverlapSphere(ponto, projetil.m_aoe, Projectile.s_rayMaskSolids))
                {
                    // FindHitObject maps each collider to its hit object, and only objects with a
                    // Character component are kept.
                    Character alvo = Projectile.FindHitObject(colisao).GetComponent<Character>();
                    if (alvo != null)
                    {
                        conjunto.Add(alvo);
                    }
                }
            }
            return conjunto;
        }

        internal static void Saltar(Vector3 de, Character para)
        {
            // Receivers draw an arc from de to the target's center and show a spark at the target.
            Avisar(Salto, de, para.GetCenterPoint());
        }

        private static void Avisar(int tipo, Vector3 a, Vector3 b)
        {
            // Routed to target 0L; the call is skipped when no routed RPC instance exists.
            ZRoutedRpc.instance?.InvokeRoutedRPC(0L, Rpc, tipo, a, b);
        }

        internal static void RPC_Raio(long remetente, int tipo, Vector3 a, Vector3 b)
        {
            if (Transformacao.SemTela)
            {
                return;
            }
            // Visibility is measured from the local player, else the camera, else the point
            // itself, which gives distance 0 and always shows. A Salto is checked at its end point
            // b.
            Vector3 onde = tipo == Salto ? b : a;
            Vector3 perto = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position
                          : GameCamera.instance != null ? GameCamera.instance.transform.position : onde;
            // Example: a hit 90 m from the local player is skipped, while one 70 m away is drawn.
            if (Vector3.Distance(perto, onde) > DistanciaVisivel)
            {
                return;
            }
            // Unknown kinds match no case and draw nothing.
            switch (tipo)
            {
                case AcertoComChoque:
                    MostrarChoque(a);
                    Mostrar(moldeDaFaisca, a);
                    return;
                case Acerto:
                    Mostrar(moldeDaFaisca, a);
                    return;
                case Salto:
                    ArcoDeRaio.Criar(a, b);
                    Mostrar(moldeDaFaisca, b);
                    return;
            }
        }

        internal static void MostrarLocal(Vector3 ponto)
        {
            // Shows the same spark directly on this client without an RPC, and adds the shock only
            // when both area settings are above zero.
            if (Plugin.AreaDoRaio.Value > 0f && Plugin.DanoEmAreaDoRaio.Value > 0f)
            {
                MostrarChoque(ponto);
            }
            Mostrar(moldeDaFaisca, ponto);
        }

        private static GameObject Mostrar(GameObject molde, Vector3 ponto)
        {
            // Spawns with identity rotation, and returns null when the template was never built.
            return molde != null ? UnityEngine.Object.Instantiate(molde, ponto, Quaternion.identity) : null;
        }

        // A onda do choque acompanha o tamanho da área do dano.
        private static void MostrarChoque(Vector3 ponto)
        {
            GameObject choque = Mostrar(moldeDoChoque, ponto);
            // Looks only for a direct child named "shockwave"; without one, the shock keeps its
            // template size.
            ParticleSystem onda = choque != null ? choque.transform.Find("shockwave")?.GetComponent<ParticleSystem>() : null;
            if (onda != null)
            {
                ParticleSystem.MainModule main = onda.main;
                // Sets the start size outright, e.g. area 5 gives 2.2 × 5 = 11, replacing the 30%
                // scaling from PrepararChoque for this system only.
                main.startSize = EsferaPorMetro * Plugin.AreaDoRaio.Value;
            }
        }

        internal static ParticleSystem.MinMaxCurve Vezes(ParticleSystem.MinMaxCurve curva, float fator)
        {
            // MinMaxCurve is a struct, so the changed copy is returned and must be assigned back.
            // Curve modes scale through curveMultiplier; e.g. TwoConstants 1 to 3 at 0.3 becomes
            // 0.3 to 0.9.
            switch (curva.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    curva.constant *= fator;
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    curva.constantMin *= fator;
                    curva.constantMax *= fator;
                    break;
                default:
                    curva.curveMultiplier *= fator;
                    break;
            }
            return curva;
        }

        // Quantidade de emissões de um sistema, pela fração dada.
        internal static void Menos(ParticleSystem sistema, float fracao)
        {
            ParticleSystem.EmissionModule emissao = sistema.emission;
            emissao.rateOverTime = Vezes(emissao.rateOverTime, fracao);
            // Bursts are read into an array, scaled, and written back with SetBursts, because
            // changes to the array alone do not reach the system.
            ParticleSystem.Burst[] explosoes = new ParticleSystem.Burst[emissao.burstCount];
            emissao.GetBursts(explosoes);
            for (int i = 0; i < explosoes.Length; i++)
            {
                ParticleSystem.MinMaxCurve contagem = Vezes(explosoes[i].count, fracao);
                if (contagem.mode == ParticleSystemCurveMode.Constant)
                {
                    // A constant burst count is rounded and kept at least 1, e.g. 10 × 0.3 = 3,
                    // and 2 × 0.3 = 0.6 rounds to 1.
                    contagem.constant = Mathf.Max(1f, Mathf.Round(contagem.constant));
                }
                explosoes[i].count = contagem;
            }
            emissao.SetBursts(explosoes);
        }

        // A cor dada, no brilho da cor original.
        private static Color Matiz(Color original, Color cor)
        {
            // Keeps the original brightness (its largest channel) and its alpha. Example: original
            // (0.5, 0.4, 0.2, 0.8) tinted with (1, 0, 0.5) gives (0.5, 0, 0.25, 0.8).
            float brilho = Mathf.Max(original.r, Mathf.Max(original.g, original.b));
            return new Color(cor.r * brilho, cor.g * brilho, cor.b * brilho, original.a);
        }

        private static Gradient Matiz(Gradient original, Color cor)
        {
            if (original == null)
            {
                return null;
            }
            // Only color keys are tinted; the alpha keys and blend mode carry over into a new
            // Gradient.
            GradientColorKey[] chaves = original.colorKeys;
            for (int i = 0; i < chaves.Length; i++)
            {
                chaves[i].color = Matiz(chaves[i].color, cor);
            }
            Gradient novo = new Gradient { mode = original.mode };
            novo.SetKeys(chaves, original.alphaKeys);
            return novo;
        }

        internal static ParticleSystem.MinMaxGradient Matiz(ParticleSystem.MinMaxGradient original, Color cor)
        {
            // Each mode keeps its shape. RandomColor is rebuilt from its gradient and has its mode
            // restored, and any other mode becomes the flat color cor.
            switch (original.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Matiz(original.color, cor));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(Matiz(original.colorMin, cor), Matiz(original.colorMax, cor));
                case ParticleSystemGradientMode.Gradient:
                    return new ParticleSystem.MinMaxGradient(Matiz(original.gradient, cor));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(Matiz(original.gradientMin, cor), Matiz(original.gradientMax, cor));
                case ParticleSystemGradientMode.RandomColor:
                    return new ParticleSystem.MinMaxGradient(Matiz(original.gradient, cor)) { mode = ParticleSystemGradientMode.RandomColor };
                default:
                    return new ParticleSystem.MinMaxGradient(cor);
            }
        }

        // Tinge as cores dos dados extras das partículas.
        private static void TingirDadosExtras(GameObject raiz, Color cor)
        {
            foreach (ParticleSystem sistema in raiz.GetComponentsInChildren<ParticleSystem>(true))
            {
                TingirDadosExtras(sistema, cor);
            }
        }

        internal static void TingirDadosExtras(ParticleSystem sistema, Color cor)
        {
            ParticleSystem.CustomDataModule dados = sistema.customData;
            // Only channels Custom1 and Custom2 in Color mode are tinted, and disabled custom data
            // is left alone.
            if (!dados.enabled)
            {
                return;
            }
            foreach (ParticleSystemCustomData canal in new[] { ParticleSystemCustomData.Custom1, ParticleSystemCustomData.Custom2 })
            {
                if (dados.GetMode(canal) == ParticleSystemCustomDataMode.Color)
                {
                    dados.SetColor(canal, Matiz(dados.GetColor(canal), cor));
                }
            }
        }

        // Cópias tingidas dos materiais de cada renderer; o material original não é tocado.
        private static void TingirMateriais(GameObject raiz, Color cor)
        {
            foreach (ParticleSystemRenderer render in raiz.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                TingirMateriais(render, cor);
            }
        }

        internal static void TingirMateriais(ParticleSystemRenderer renderer, Color cor)
        {
            if (renderer == null)
            {
                return;
            }
            // Each non-null material is replaced by a new copy with every listed color property
            // tinted, and the array is assigned back so the renderer uses the copies.
            Material[] materiais = renderer.sharedMaterials;
            for (int i = 0; i < materiais.Length; i++)
            {
                if (materiais[i] == null)
                {
                    continue;
                }
                Material proprio = new Material(materiais[i]);
                foreach (string propriedade in PropriedadesDeCor)
                {
                    if (proprio.HasProperty(propriedade))
                    {
                        proprio.SetColor(propriedade, Matiz(proprio.GetColor(propriedade), cor));
                    }
                }
                materiais[i] = proprio;
            }
            renderer.sharedMaterials = materiais;
        }
    }

    // Um traço roxo de uma ponta à outra do salto, que treme e some em 0,35 s.
    internal sealed class ArcoDeRaio : MonoBehaviour
    {
        private const float Duracao = 0.35f;
        /// <summary>
        /// Ten points: both ends stay fixed and the eight between them jitter.
        /// </summary>
        private const int Pontos = 10;

        /// <summary>
        /// Shared by every arc and created on the first Criar that finds the transparent shader.
        /// </summary>
        private static Material material;
        private LineRenderer linha;
        private Vector3 de;
        private Vector3 para;
        private float inicio;
        private float tremerEm;

        internal static void Criar(Vector3 de, Vector3 para)
        {
            // Does nothing without the transparent shader. Otherwise it creates an unparented
            // object and sets its positions at once through Tremer, before the first Update.
            Shader transparente = VisualEspectral.ShaderTransparente;
            if (transparente == null)
            {
                return;
            }
            if (material == null)
            {
                material = new Material(transparente) { name = "evlalin_arco_do_raio" };
            }
            GameObject objeto = new GameObject("evlalin_ArcoDoRaio");
            ArcoDeRaio arco = objeto.AddComponent<ArcoDeRaio>();
            arco.de = de;
            arco.para = para;
            arco.inicio = Time.time;
            arco.linha = objeto.AddComponent<LineRenderer>();
            arco.linha.sharedMaterial = material;
            arco.linha.useWorldSpace = true;
            arco.linha.positionCount = Pontos;
            arco.linha.startWidth = 0.1f;
            arco.linha.endWidth = 0.05f;
            arco.linha.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            arco.linha.receiveShadows = false;
            arco.Tremer();
        }

        private void Tremer()
        {
            // Jitter is 6% of the length, clamped between 0.15 and 0.6: a 5 m jump gives 0.3, a 1
            // m jump 0.15, and a 20 m jump 0.6.
            float amplitude = Mathf.Clamp(Vector3.Distance(de, para) * 0.06f, 0.15f, 0.6f);
            for (int i = 0; i < Pontos; i++)
            {
                // Points are spaced evenly at i/9 of the way from de to para.
                Vector3 ponto = Vector3.Lerp(de, para, i / (float)(Pontos - 1));
                // As pontas ficam fixas.
                if (i > 0 && i < Pontos - 1)
                {
                    ponto += UnityEngine.Random.insideUnitSphere * amplitude;
                }
                linha.SetPosition(i, ponto);
            }
            // A new random shape is due every 0.05 s, giving roughly seven shapes over the 0.35 s
            // life.
            tremerEm = Time.time + 0.05f;
        }

        private void Update()
        {
            // decorrido runs from 0 to 1 over Duracao, and the object is destroyed once it reaches
            // 1.
            float decorrido = (Time.time - inicio) / Duracao;
            if (decorrido >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time >= tremerEm)
            {
                Tremer();
            }
            // Forte no estouro e esmaecendo rápido no fim.
            Color cor = RaioDaEssencia.Roxo;
            // Alpha is 1 − decorrido², e.g. 0.75 at half time and 0.19 at 90%.
            cor.a = 1f - decorrido * decorrido;
            linha.startColor = cor;
            linha.endColor = cor;
        }
    }

    // Registra o RPC que mostra o raio aos outros jogadores.
    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    internal static class RegistrarRpcDoRaio
    {
        private static void Postfix()
        {
            // The generic types must match the int and two Vector3 values that Avisar sends.
            ZRoutedRpc.instance.Register<int, Vector3, Vector3>(RaioDaEssencia.Rpc, RaioDaEssencia.RPC_Raio);
        }
    }

    // Prepara o projétil da essência de relâmpago do jogador local.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class PrepararRaioDaEssencia
    {
        private static void Postfix(Projectile __instance, Character owner, ItemDrop.ItemData item)
        {
            // Only projectiles owned by the local player and fired from the item whose essence Id
            // is "relampago" are prepared.
            if (Efeitos.EhLocal(owner) && EssenciaDoMago.DoItem(item)?.Id == "relampago")
            {
                RaioDaEssencia.Preparar(__instance);
            }
        }
    }

    // Pinta de roxo o raio dos outros jogadores.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.FixedUpdate))]
    internal static class RaioRoxoNosOutros
    {
        /// <summary>
        /// Set after the first exception, so the check is not retried on every physics step for the
        /// rest of the session.
        /// </summary>
        private static bool desligado;

        private static void Postfix(Projectile __instance)
        {
            // Skips the owner's copy, which Preparar already painted, and any projectile without a
            // valid network view.
            if (desligado || Transformacao.SemTela || __instance.m_nview == null || !__instance.m_nview.IsValid() || __instance.m_nview.IsOwner())
            {
                return;
            }
            try
            {
                ZDO dados = __instance.m_nview.GetZDO();
                // Paints only when the lightning flag is set, the Juízo key is 0, and the
                // projectile is not already painted.
                if (dados.GetBool(RaioDaEssencia.ChaveDoRaio, false)
                    && dados.GetInt(MaoDoJuizo.ChaveDoJuizo, 0) == 0
                    && !__instance.TryGetComponent<RaioPintado>(out _))
                {
                    RaioDaEssencia.Pintar(__instance.gameObject);
                }
            }
            catch (Exception erro)
            {
                desligado = true;
                Plugin.Log.LogError($"Roxo do raio nos outros jogadores desligado nesta sessão: {erro}");
            }
        }
    }

    // No primeiro acerto do raio do jogador local: o aviso do acerto e o dano em área.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    internal static class ChoqueDoRaio
    {
        private static void Prefix(Projectile __instance, out bool __state)
        {
            // Records m_didHit before OnHit runs, so the postfix can tell the first hit from later
            // calls.
            __state = __instance.m_didHit;
        }

        private static void Postfix(Projectile __instance, Collider collider, Vector3 hitPoint, bool water, bool __state)
        {
            // Continues only when this call turned m_didHit from false to true, the hit was not on
            // water, and the projectile carries ProjetilDoRaio from Preparar.
            if (__state || !__instance.m_didHit || water || !__instance.TryGetComponent(out ProjetilDoRaio _))
            {
                return;
            }
            // Only a projectile owned by the local player goes on to the notice and the area
            // damage.
            if (__instance.m_owner is Player player && player == Player.m_localPlayer)
            {
                RaioDaEssencia.Acertou(__instance, player, hitPoint, collider);
            }
        }
    }
}
