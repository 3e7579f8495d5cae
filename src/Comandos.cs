using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos
{
    // Soltam Essência na hora, para testar as árvores sem jogar:
    //   test-adm    → Essência para encher as árvores e liga os atributos dos chefes.
    //   test-recarga → liga/desliga a recarga do modo de classe (on-off).
    internal sealed class ComandoTeste : ConsoleCommand
    {
        private static readonly Poder[] PoderesDeClasse = { Poder.Berserker, Poder.Vigilante, Poder.Iluminado };
        private const int NiveisDePoder = 5;

        public override string Name => "test-adm";
        public override string Help => "Árvore da Essência: Essência para completar as árvores e os atributos de todos os chefes";

        // Os dois comandos de teste.
        internal static void Registrar()
        {
            CommandManager.Instance.AddConsoleCommand(new ComandoTeste());
            CommandManager.Instance.AddConsoleCommand(new ComandoSemRecarga());
        }

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            // Needs a character in the world, since the essence and the chief records live on the
            // player.
            if (player == null) { Console.instance.Print("Entre no mundo antes de usar o test-adm."); return; }
            // The full cost of every talent level, whatever is already learned, so the grant
            // always covers filling every tree.
            long gasto = Catalogo.Todos.Sum(Catalogo.CustoTotal);
            // Poderes de Classe até o nível 5.
            long gastoPoderes = 0L;
            // Levels 2 through 5 for each of the three class powers; level 1 is not priced here.
            foreach (int nivel in new[] { 2, 3, 4, 5 }) gastoPoderes += Poderes.CustoDoNivel(nivel) * PoderesDeClasse.Length;
            // Potência das armas até o nível 8 e todos os ramos.
            for (int nivel = 2; nivel <= 8; nivel++) gastoPoderes += ArmasEspectrais.CustoDoNivel(nivel) * ArmasEspectrais.Todas.Count;
            long gastoRamos = 0L;
            foreach (ArmaEspectral arma in ArmasEspectrais.Todas)
                for (int n = 0; n < 3; n++)
                    for (int nivel = 1; nivel <= Ramos.MaxDoNo(arma, n); nivel++) gastoRamos += Ramos.Custo(n, nivel) * Ramos.Todos.Count;
            gastoPoderes += gastoRamos;
            // Added on top of the current balance, not set.
            Essencia.Adicionar(player, gasto + gastoPoderes);
            foreach (Chefe chefe in Chefes.Todos)
                player.m_customData[chefe.Chave] = "1";
            Poderes.ZerarRecarga(player); // o personagem já sai dos testes com o modo pronto
            Janela.AtualizarSeAberta();
            string final = $"+{Essencia.Formatar(gasto + gastoPoderes)} Essência de Valheim e os {Chefes.Todos.Count} chefes liberados";
            player.Message(MessageHud.MessageType.Center, final);
            Console.instance.Print($"test-adm: {final} (talentos {Essencia.Formatar(gasto)}; poderes até o nível {NiveisDePoder}, " +
                $"Potência das armas até o 8 e todos os ramos {Essencia.Formatar(gastoPoderes)}). Recarga do poder zerada.");
        }
    }

    internal sealed class ComandoSemRecarga : ConsoleCommand
    {
        public override string Name => "test-recarga";
        public override string Help => "Árvore da Essência: liga/desliga a recarga do modo de classe (para testes)";

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null) { Console.instance.Print("Entre no mundo antes de usar o test-recarga."); return; }
            // Returns the new state: true means the cooldown is now off.
            bool ligou = Poderes.AlternarSemRecarga(player);
            string aviso = ligou ? "Modo de classe sem recarga (digite test-recarga de novo para voltar ao normal)" : "Recarga do modo de classe de volta ao normal";
            player.Message(MessageHud.MessageType.Center, aviso);
            Console.instance.Print($"test-recarga: {aviso}.");
            Janela.AtualizarSeAberta(); // o Catálogo aberto nesta hora já mostra a recarga zerada
        }
    }
}
