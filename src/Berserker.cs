using UnityEngine;

namespace Talentos
{
    // O Modo Berserker do jogador local: enquanto dura, os monstros em volta só querem ele
    // (a provocação contínua), todo golpe recebido é aparado por inteiro (AparoCompleto e
    // SemDanoContinuo) e o ataque corre VelocidadeBerserker vezes mais rápido.
    internal static class Berserker
    {
        /// <summary>
        /// How far the taunt reaches, in metres, measured from the Berserker's feet.
        /// </summary>
        private const float RaioDaProvocacao = 15f;

        /// <summary>
        /// The taunt is renewed every half second rather than every frame: the nearby search
        /// builds and sorts a list, and the creatures' own AI only picks a new target every few
        /// seconds anyway.
        /// </summary>
        private const float IntervaloDaProvocacao = 0.5f;

        private static float proximaProvocacao;

        /// <summary>
        /// True while this code has the animator running faster, so the speed is put back to 1
        /// once, when the attack or the mode ends, and never touched otherwise.
        /// </summary>
        private static bool acelerado;

        // O modo que o Poderes liga e o Transformacao anima.
        internal static bool Ativo => Poderes.Ativo(Poder.Berserker);

        // Chamado uma vez no Awake do plug-in: o modo começa sem provocação marcada e sem
        // animação acelerada.
        internal static void Iniciar()
        {
            proximaProvocacao = 0f;
            acelerado = false;
        }

        // A cada quadro, no jogador local.
        internal static void AoAtualizar(Player player)
        {
            Acelerar(player);
            if (!Ativo || player.IsDead() || Time.time < proximaProvocacao)
            {
                return;
            }
            proximaProvocacao = Time.time + IntervaloDaProvocacao;
            Provocar(player);
        }

        // Os inimigos em volta largam quem estavam seguindo e vêm atrás do Berserker.
        private static void Provocar(Player player)
        {
            foreach (Character monstro in EfeitosDosRamos.Perto(player.transform.position, RaioDaProvocacao, player))
            {
                // Only a creature with a MonsterAI hunts a target; animals that only flee are
                // left alone. Only the creature's owner runs its AI, so in a group the taunt
                // holds for the creatures this client controls.
                if (monstro.GetBaseAI() is MonsterAI ia && ia.m_targetCreature != player)
                {
                    ia.m_targetCreature = player;
                    ia.SetAlerted(true);
                }
            }
        }

        // O ataque fica VelocidadeBerserker vezes mais rápido: a animação do golpe é que marca
        // o tempo do ataque, então basta acelerar o animador enquanto ele dura.
        private static void Acelerar(Player player)
        {
            Animator animador = player.m_animator;
            if (animador == null)
            {
                return;
            }
            if (Ativo && player.InAttack())
            {
                // Only a normal-speed animator is sped up, so the game's hit pause (a speed near
                // 0) is left to run and hands the faster speed back when it ends.
                if (Mathf.Approximately(animador.speed, 1f))
                {
                    animador.speed = Plugin.VelocidadeBerserker.Value;
                    acelerado = true;
                }
            }
            else if (acelerado)
            {
                animador.speed = 1f;
                acelerado = false;
            }
        }
    }
}
