using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Talentos.Tests;

// A Essência de Relâmpago do mago: o choque em área em volta do acerto e o salto em cadeia.
public class RaioTests
{
    // Um Iluminado com o Relâmpago de graça e a Essência na mão, diante de um Greydwarf a 2 m;
    // os outros Greydwarfs ficam de lado, a x metros do primeiro.
    private static List<Character> MagoDoRaio(string niveis, params float[] deLado)
    {
        Player p = Jogo.NovoJogador();
        p.m_customData["evlalin.talentos.poder"] = "Iluminado";
        p.m_customData["evlalin.talentos.elementogratis"] = "relampago";
        p.m_customData["evlalin.talentos.ramo.essencia.relampago"] = niveis;
        Motor.Quadro();
        p.AddEitr(p.GetMaxEitr());
        Jogo.Rodar("key U");
        var alvos = new List<Character>();
        foreach (float x in deLado.Prepend(0f))
        {
            Jogo.Rodar("spawn Greydwarf");
            Character c = Character.GetAllCharacters().Last(o => !o.IsPlayer());
            c.transform.position += new Vector3(x, 0f, 0f);
            alvos.Add(c);
        }
        return alvos;
    }

    private static float Perdeu(Character c) => c.GetMaxHealth() - c.GetHealth();

    // O choque fere com a fração do disparo quem está a até 3 m do acerto, mas não o acertado
    // de novo nem quem está mais longe; com 0% não há choque.
    [Theory]
    [InlineData(30f)]
    [InlineData(0f)]
    public void ChoqueDoRaioFereQuemEstaNaAreaMenosOAcertado(float porcento)
    {
        Jogo.Iniciar();
        float dano = Plugin.DanoEmAreaDoRaio.Value, cadeia = Plugin.ChanceDeCadeiaDoRaio.Value;
        Plugin.DanoEmAreaDoRaio.Value = porcento;
        Plugin.ChanceDeCadeiaDoRaio.Value = 0f;
        try
        {
            List<Character> c = MagoDoRaio("1,0,0", 2f, -5f);

            Jogo.Rodar("attack");

            Assert.True(Perdeu(c[0]) > 0f);
            Assert.Equal(Perdeu(c[0]) * porcento / 100f, Perdeu(c[1]), 2);
            Assert.Equal(0f, Perdeu(c[2]));
        }
        finally
        {
            Plugin.DanoEmAreaDoRaio.Value = dano;
            Plugin.ChanceDeCadeiaDoRaio.Value = cadeia;
        }
    }

    // Fora da área do choque, o raio salta com metade do relâmpago (um quarto do disparo, que é
    // metade esmagador e metade relâmpago): pela chance da configuração sem o nó Cadeia, sempre
    // com ele, para dois vizinhos no nível 2.
    [Theory]
    [InlineData(0f, "1,0,0", 0)]
    [InlineData(100f, "1,0,0", 1)]
    [InlineData(0f, "1,0,1", 1)]
    [InlineData(0f, "1,0,2", 2)]
    public void RaioSaltaParaOsVizinhosComMetadeDoRelampago(float chance, string niveis, int saltos)
    {
        Jogo.Iniciar();
        float antes = Plugin.ChanceDeCadeiaDoRaio.Value;
        Plugin.ChanceDeCadeiaDoRaio.Value = chance;
        try
        {
            List<Character> c = MagoDoRaio(niveis, 5f, -6f);

            Jogo.Rodar("attack");

            Assert.True(Perdeu(c[0]) > 0f);
            for (int i = 1; i < c.Count; i++)
                Assert.Equal(i <= saltos ? Perdeu(c[0]) / 4f : 0f, Perdeu(c[i]), 2);
        }
        finally { Plugin.ChanceDeCadeiaDoRaio.Value = antes; }
    }
}
