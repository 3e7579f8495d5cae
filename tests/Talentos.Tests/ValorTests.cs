using Xunit;

namespace Talentos.Tests;

public class ValorTests
{
    private static long DoPrefab(string prefab, int quantos = 1, int qualidade = 1)
    {
        ItemDrop.ItemData item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_quality = qualidade;
        return Valor.DoItem(item, quantos);
    }

    [Theory]
    [InlineData("Club", 1, 3, 30)]              // cada grau acima do 1 soma a receita nele: 12 + 3 × 2 + 6 × 2
    [InlineData("ArrowWood", 20, 1, 16)]        // receita rende 20: 8 madeiras ÷ 20 por flecha
    [InlineData("Bronze", 1, 1, 162)]           // 2 cobre + 1 estanho, do forno: minério 50 + 2 carvões
    [InlineData("TrophyGreydwarf", 1, 1, 8)]    // cai de criatura: 2 × 40 ÷ 100 × 50% ÷ 5%
    [InlineData("Ruby", 3, 1, 120)]             // vende por 20 moedas × 2
    [InlineData("MushroomMagecap", 5, 1, 120)]  // comprado: 60 moedas a pilha de 5, × 2
    [InlineData("TrophyEikthyr", 1, 1, 50)]     // troféu: 20% dos 250 do Eikthyr
    [InlineData("HardAntler", 1, 1, 25)]        // material do chefe: 50% do troféu
    [InlineData("AncientSeed", 3, 1, 100)]      // invoca o Ancião: 20% de 500 pelos 3 do altar
    [InlineData("Coins", 10, 1, 20)]            // moeda: Essência por moeda
    public void OValorDeUmItemVemDaSuaRegra(string prefab, int quantos, int qualidade, long esperado)
    {
        Jogo.NovoJogador();
        Assert.Equal(esperado, DoPrefab(prefab, quantos, qualidade));
    }

    [Fact]
    public void ValorFixoVenceTodasAsRegrasEOPrecoDeCompraEOTeto()
    {
        Jogo.NovoJogador();
        string antes = Plugin.ValoresFixos.Value;
        Plugin.ValoresFixos.Value = "Wood=100, Club=7";
        try
        {
            Assert.Equal(100, DoPrefab("Wood"));
            // Fixo também ignora os graus de qualidade.
            Assert.Equal(7, DoPrefab("Club", 1, 3));
            // A flecha de sílex pela receita passaria de 40, mas o vendedor a vende por 1,5 moeda.
            Assert.Equal(3, DoPrefab("ArrowFlint"));
        }
        finally { Plugin.ValoresFixos.Value = antes; }
    }

    [Fact]
    public void MudarAConfigRecalculaOsValores()
    {
        Jogo.NovoJogador();
        Assert.Equal(40, DoPrefab("Ruby"));
        float antes = Plugin.EssenciaPorMoeda.Value;
        Plugin.EssenciaPorMoeda.Value = 3f;
        try { Assert.Equal(60, DoPrefab("Ruby")); }
        finally { Plugin.EssenciaPorMoeda.Value = antes; }
        Assert.Equal(40, DoPrefab("Ruby"));
    }
}
