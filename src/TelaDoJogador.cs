using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // ---------- o que o quadro tem a dizer ----------

    // Para onde a tela aponta: tipo, id, número e ramo.
    internal sealed class Alvo
    {
        internal TipoAlvo Tipo;
        internal string Id;
        internal int Numero;
        internal Ramo Ramo;

        /// <summary>
        /// Ramo is compared by reference, not with Equals.
        /// </summary>
        internal bool Igual(Alvo outro)
        {
            return outro != null && outro.Tipo == Tipo && outro.Id == Id && outro.Numero == Numero
                && outro.Ramo == Ramo;
        }
    }

    internal sealed class LinhaDaFicha
    {
        internal string Rotulo;
        internal string Valor;
        internal Color Cor;
    }

    // Um grupo de pontos, que pode vir destacado.
    internal sealed class GrupoDePontos
    {
        internal readonly List<Color> Pontos = new List<Color>();
        internal bool Destaque;
    }

    // Um botão de mais uma ação, e se ele dá para apertar agora.
    internal sealed class BotaoDaFicha
    {
        internal readonly string Texto;
        internal readonly bool Ativo;
        internal readonly Action Acao;

        internal BotaoDaFicha(string texto, bool ativo, Action acao = null)
        {
            Texto = texto;
            // A button with no action is never active, whatever is asked for.
            Ativo = ativo && acao != null;
            Acao = acao;
        }
    }

    // Um talento, o ramo dele e o nó escolhido (-1 = nenhum).
    internal sealed class PlanoDeAnimacao
    {
        internal Talento Talento;
        internal Ramo Ramo;
        /// <summary>
        /// -1 means no node is chosen.
        /// </summary>
        internal int No = -1;
    }

    // O que a tela tem para dizer num quadro. Tudo já pronto para imprimir.
    internal sealed class Ficha
    {
        /// <summary>
        /// Titulo and Sub start empty, not null. Icone, Pontos, Grupos and the buttons start null.
        /// </summary>
        internal string Titulo = "";
        internal string Sub = "";
        internal readonly List<LinhaDaFicha> Linhas = new List<LinhaDaFicha>();

        // A estampa do cartão: o símbolo do talento e as cores dele.
        internal string Icone;
        internal Color IconeCor;
        internal Color Fundo;
        internal Color Borda;
        internal List<Color> Pontos;
        internal List<GrupoDePontos> Grupos;

        // O nível e o progresso.
        internal string NivelTexto;
        internal string ProgressoTexto;
        internal float Progresso = -1f;

        internal string Aviso;

        // Os botões da ficha.
        internal BotaoDaFicha Extra;
        internal BotaoDaFicha B1;

        internal void Linha(string rotulo, string valor, Color cor)
        {
            Linhas.Add(new LinhaDaFicha { Rotulo = rotulo, Valor = valor, Cor = cor });
        }
    }
}
