/*
 * Reveals nearby creatures to players close to a caster. Abrir broadcasts the caster's position
 * and name through a routed RPC. Each receiver in RPC_Olho checks that it is alive, not flagged
 * SemTela and within RaioDoOlho of that position. Revelar then destroys any previous revelation
 * and starts a RevelacaoDoOlho on a new object with the game camera and a fresh material, and a
 * centre message reports the count. The material is a copy of one found once in the listed aspect
 * prefabs, or a plain transparent one when that option is off or nothing was found.
 */
using System;
using System.IO.Compression;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>A magia de ver os monstros, a pedido (e de novo a cada toque).
    /// O RPC chega a todos; só quem está no raio do mago vê as criaturas.</summary>
    internal static class OlhoDoAbismo
    {
        /// <summary>
        /// RPC name, also used as the name of the revelation's GameObject.
        /// </summary>
        internal const string Rpc = "evlalin_OlhoDoAbismo";
        internal static readonly Color Rosa = new Color(1f, 0.36f, 0.76f, 1f);

        /// <summary>Os prefabs dos aspectos de onde se tira o material
        /// espectral.</summary>
        private static readonly string[] Aspectos =
        {
            "Aspect_Moder", "Aspect_Eikthyr", "Aspect_Elder", "Aspect_Bonemass",
            "Aspect_Yagluth", "Aspect_SeekerQueen", "Aspect_Fader"
        };

        /// <summary>
        /// Cached aspect material; it stays null if the search found none.
        /// </summary>
        private static Material moldeEspectral;
        /// <summary>
        /// Set as soon as a search starts, so a failed search is not repeated and later calls
        /// return the cached result.
        /// </summary>
        private static bool procurouAspecto;
        /// <summary>
        /// The current revelation, destroyed before the next one starts, so repeated casts restart
        /// rather than stack.
        /// </summary>
        private static RevelacaoDoOlho atual;

        internal static void Abrir(Player player)
        {
            // With no routed RPC instance, nothing is sent. The caster's position travels with the
            // call because each receiver measures its own distance to it.
            ZRoutedRpc.instance?.InvokeRoutedRPC(0, Rpc,
                player.transform.position, player.GetPlayerName());
        }

        internal static void RPC_Olho(long remetente, Vector3 onde, string mago)
        {
            Player meu = Player.m_localPlayer;
            // There is 0.5 of slack on top of the configured radius: with a radius of 30, a player
            // 30.4 away still sees the creatures.
            if (Transformacao.SemTela || meu == null || meu.IsDead() ||
                Vector3.Distance(meu.transform.position, onde) > Plugin.RaioDoOlho.Value + 0.5f)
            {
                return;
            }
            int quantas;
            try
            {
                // A failure while revealing is logged, and no message is shown.
                quantas = Revelar();
            }
            catch (Exception erro)
            {
                Plugin.Log.LogError("Olho do Abismo: erro ao revelar as criaturas: " + erro);
                return;
            }
            string contagem = quantas == 0 ? Idioma.T("magia.olho.nenhuma") :
                Idioma.Plural("magia.olho.criaturas", quantas);
            string nome = Catalogo.PorId["olho_do_abismo"].Nome;
            // If the RPC's sender is this peer's UID, the cast is the player's own; otherwise the
            // ally text names the caster.
            meu.Message(MessageHud.MessageType.Center,
                remetente == ZNet.GetUID()
                    ? Idioma.T("magia.olho.seu", ("magia", nome), ("criaturas", contagem))
                    : Idioma.T("magia.olho.aliado", ("jogador", mago), ("magia", nome),
                        ("criaturas", contagem)), 0, null);
        }

        /// <summary>Apaga a revelação anterior e começa outra com a câmera e o
        /// material da vez; devolve quantas criaturas foram reveladas.</summary>
        private static int Revelar()
        {
            if (atual != null)
            {
                // DestroyImmediate removes the old revelation at once, before the new object is
                // created in the same call.
                UnityEngine.Object.DestroyImmediate(atual.gameObject);
            }
            // Prefers the game camera, then Camera.main. With neither, nothing is revealed and 0
            // is reported.
            Camera camera = GameCamera.instance != null ? GameCamera.instance.m_camera :
                Camera.main;
            if (camera == null)
            {
                return 0;
            }
            Material molde = MaterialDaVez();
            if (molde == null)
            {
                return 0;
            }
            GameObject suporte = new GameObject(Rpc);
            atual = suporte.AddComponent<RevelacaoDoOlho>();
            return atual.Comecar(camera, molde);
        }

        /// <summary>Uma cópia do material dos aspectos, quando ligado nas opções
        /// e achado; senão um transparente simples.</summary>
        private static Material MaterialDaVez()
        {
            // The aspect search is not run at all when the option is off.
            Material espectral = Plugin.OlhoEspectral.Value ? Espectral() : null;
            if (espectral != null)
            {
                // Copied each time so every revelation owns its material and the cached template
                // stays unchanged.
                Material copia = new Material(espectral);
                copia.name = "evlalin_olho_espectral";
                return copia;
            }
            Shader simples = VisualEspectral.ShaderTransparente;
            if (simples == null)
            {
                return null;
            }
            Material transparente = new Material(simples);
            transparente.name = "evlalin_olho_brilho";
            return transparente;
        }

        /// <summary>O material dos aspectos, procurado uma só vez nos prefabs
        /// carregados no jogo.</summary>
        private static Material Espectral()
        {
            // When ZNetScene is missing, the flag stays unset, so the search is tried again on a
            // later call.
            if (procurouAspecto || ZNetScene.instance == null)
            {
                return moldeEspectral;
            }
            procurouAspecto = true;
            foreach (string aspecto in Aspectos)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(aspecto);
                if (prefab == null)
                {
                    continue;
                }
                foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material material in renderer.sharedMaterials)
                    {
                        // The first material whose name starts with Aspect_mat wins, searching
                        // prefabs in list order and including inactive renderers.
                        if (material != null && material.name.StartsWith("Aspect_mat"))
                        {
                            moldeEspectral = new Material(material);
                            moldeEspectral.name = "evlalin_olho_aspecto";
                            Plugin.Log.LogInfo("Olho do Abismo: material " + material.name +
                                               " (" + material.shader.name + ") do " + aspecto + ".");
                            return moldeEspectral;
                        }
                    }
                }
            }
            Plugin.Log.LogWarning("Olho do Abismo: material dos aspectos não encontrado; os monstros " +
                                  "aparecem com o brilho simples.");
            return null;
        }

        /// <summary>Só criaturas vivas e não domadas, fora jogadores, o que os
        /// jogadores invocam e os bonecos de treino.</summary>
        internal static bool Revelavel(Character criatura)
        {
            // The null check comes first, so the later checks never run on a missing creature.
            // Tamed creatures and the listed player-side factions are excluded along with players
            // and the dead.
            return criatura != null && !criatura.IsPlayer() && !criatura.IsDead() &&
                   !criatura.IsTamed() && criatura.m_faction != Character.Faction.Players &&
                   criatura.m_faction != Character.Faction.PlayerSpawned &&
                   criatura.m_faction != Character.Faction.TrainingDummy;
        }
    }
}
