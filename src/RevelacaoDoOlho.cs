using System.Collections.Generic;
using UnityEngine;

namespace Talentos;

// Uma câmera própria que desenha só os monstros, por cima da câmera do jogo: as meshes desses monstros
// recebem uma cópia, numa camada exclusiva daquela câmera, com o material do olho.
internal sealed class RevelacaoDoOlho : MonoBehaviour
{
    private readonly List<GameObject> copias = new();
    private readonly List<Camera> semACamada = new();
    private int bitDaCamada;
    private Material material;
    private bool  espectral;
    private Color cor;
    private float refracao;
    private Camera principal;
    private Camera cameraDoOlho;

    private float inicio;
    private float duracao;
    private float apagar;

    private const float Surgir = 0.15f;   // segundos até a força cheia.
    private const string NomeDaCopia = "evlalin_olho";

    /// <summary>
    /// Returns how many creatures got at least one copy. With no free layer, copies keep the
    /// original layer and no extra camera is made.
    /// </summary>
    internal int Comecar(Camera cameraPrincipal, Material materialDaVez)
    {
        this.principal = cameraPrincipal;
        this.material  = materialDaVez;
        this.inicio    = Time.time;
        this.duracao   = Plugin.DuracaoDoOlho.Value;
        this.apagar    = Plugin.ApagarDoOlho.Value;

        // Com _RefractionIntensity, o material é espectral: a refração também se acende e se apaga com a força.
        this.espectral  = material.HasProperty("_RefractionIntensity");
        this.refracao   = this.espectral ? material.GetFloat("_RefractionIntensity") : 0f;

        // A cor é `OlhoDoAbismo.Rosa`; a opacidade vem do material, quando espectral.
        this.cor = this.espectral
            ? new Color(OlhoDoAbismo.Rosa.r, OlhoDoAbismo.Rosa.g, OlhoDoAbismo.Rosa.b, material.GetColor("_Color").a)
            : new Color(OlhoDoAbismo.Rosa.r, OlhoDoAbismo.Rosa.g, OlhoDoAbismo.Rosa.b, 0.45f);

        // Uma camada que nenhuma outra câmera use é a condição de tudo: a câmera do jogo não poderá
        // enxergar as cópias.
        int camada = CamadaLivre();
        if (camada >= 0)
            CriarCamera(camada);
        else
            Plugin.Log.LogWarning("Olho do Abismo: nenhuma camada livre; os monstros aparecem, mas não através das paredes.");

        int copiados = 0;
        foreach (Character outro in Character.GetAllCharacters())
            if (OlhoDoAbismo.Revelavel(outro) && Copiar(outro, camada))
                copiados++;

        // Starts at zero strength so the copies do not flash at full color before the first
        // Update.
        Aplicar(0f);
        return copiados;
    }

    // Uma camada sem nome, de 31 para baixo, que nenhuma câmera desenhe; na falta, a primeira sem nome.
    private static int CamadaLivre()
    {
        // Union of every camera's mask: a layer bit set here is drawn by some camera.
        int usadas = 0;
        foreach (Camera c in Camera.allCameras)
            usadas |= c.cullingMask;

        int achada = -1;
        // Layers 0 to 7 are Unity's built-in ones and are never taken.
        for (int camada = 31; camada >= 8; camada--)
        {
            if (!string.IsNullOrEmpty(LayerMask.LayerToName(camada)))
                continue;

            if ((usadas & (1 << camada)) == 0)
                return camada;

            // The fallback is the highest unnamed layer that some camera draws; CriarCamera then
            // removes it from those cameras.
            if (achada < 0)
                achada = camada;
        }

        return achada;
    }

    private void CriarCamera(int camada)
    {
        int bit = 1 << camada;
        this.bitDaCamada = bit;

        // As câmeras que desenhavam a camada deixam de desenhá-la; são guardadas para restaurá-la na saída.
        foreach (Camera c in Camera.allCameras)
        {
            if ((c.cullingMask & bit) == 0)
                continue;

            this.semACamada.Add(c);
            // Every camera changed here is listed in semACamada so OnDestroy can give the bit
            // back.
            c.cullingMask &= ~bit;
        }

        GameObject corpo = new GameObject("evlalin_OlhoDoAbismo_Camera");
        // Parented with local zero offset, so it moves and turns with the main camera.
        corpo.transform.SetParent(this.principal.transform, false);

        cameraDoOlho = corpo.AddComponent<Camera>();
        // CopyFrom overwrites mask, depth and clear flags, so the overrides must come after it.
        cameraDoOlho.CopyFrom(principal);
        cameraDoOlho.clearFlags = CameraClearFlags.Depth;   // por cima do que a câmera do jogo pintou.
        cameraDoOlho.cullingMask = bit;                   // só as cópias; nada do mundo, nada do jogador.
        cameraDoOlho.depth = principal.depth + 0.5f;      // depois, portanto por cima.
        cameraDoOlho.allowHDR = false;
        cameraDoOlho.allowMSAA = false;
        cameraDoOlho.useOcclusionCulling = false;
        cameraDoOlho.renderingPath = RenderingPath.Forward;
        cameraDoOlho.depthTextureMode = DepthTextureMode.Depth;
    }

    private bool Copiar(Character criatura, int camada)
    {
        // Só o LOD0 é copiado: os renderers que só aparecem nos níveis acima dele ficam de fora.
        HashSet<Renderer> omitidos = new();
        foreach (LODGroup lods in criatura.GetComponentsInChildren<LODGroup>())
        {
            LOD[] niveis = lods.GetLODs();
            // A renderer listed in LOD0 and also in a higher level is removed again by ExceptWith,
            // so it is still copied.
            for (int i = 1; i < niveis.Length; i++)
            foreach (Renderer r in niveis[i].renderers)
                if (r != null)
                    omitidos.Add(r);

            if (niveis.Length > 0)
                omitidos.ExceptWith(niveis[0].renderers);
        }

        bool algum = false;
        foreach (Renderer original in criatura.GetComponentsInChildren<Renderer>())
        {
            // Skips earlier copies, so copies are never copied.
            if (!original.enabled || omitidos.Contains(original) || original.name == NomeDaCopia)
                continue;

            GameObject copia = Copia(original, camada);
            if (copia != null)
            {
                copias.Add(copia);
                algum = true;
            }
        }

        return algum;
    }

    private GameObject Copia(Renderer original, int camada)
    {
        // SkinnedMeshRenderer antes: `sharedMesh` como autoridade, não `.mesh`.
        SkinnedMeshRenderer deMalha = original as SkinnedMeshRenderer;
        // Renderers that are neither skinned nor MeshRenderer with a MeshFilter yield null and are
        // skipped.
        Mesh malha = deMalha != null
            ? deMalha.sharedMesh
            : original is MeshRenderer && original.TryGetComponent(out MeshFilter filtro)
                ? filtro.sharedMesh
                : null;

        if (malha == null)
            return null;

        GameObject corpo = new GameObject(NomeDaCopia);
        // Layer -1 means no free layer; the copy then uses the original's layer and the main
        // camera draws it.
        corpo.layer = camada >= 0 ? camada : original.gameObject.layer;
        corpo.transform.SetParent(original.transform, false);   // a cópia segue ossos e animação na posição e na rotação.

        Renderer copiado;
        if (deMalha != null)
        {
            SkinnedMeshRenderer skinned = corpo.AddComponent<SkinnedMeshRenderer>();
            skinned.sharedMesh          = malha;
            skinned.bones               = deMalha.bones;
            skinned.rootBone            = deMalha.rootBone;
            skinned.localBounds         = deMalha.localBounds;
            skinned.quality             = deMalha.quality;
            // Keeps the copy skinned even when off screen.
            skinned.updateWhenOffscreen = true;
            copiado = skinned;
        }
        else
        {
            corpo.AddComponent<MeshFilter>().sharedMesh = malha;
            copiado = corpo.AddComponent<MeshRenderer>();
        }

        // O mesmo material do olho para cada submalha, para que nenhuma superfície seja rosa e outra normal.
        Material[] tudo = new Material[Mathf.Max(1, malha.subMeshCount)];
        for (int i = 0; i < tudo.Length; i++)
            tudo[i] = material;
        copiado.sharedMaterials = tudo;

        copiado.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        copiado.receiveShadows = false;
        return corpo;
    }

    private void LateUpdate()
    {
        // CopyFrom ran only once; field of view and clip planes are synced every frame so zoom
        // changes stay aligned.
        if (cameraDoOlho == null || principal == null)
            return;

        cameraDoOlho.fieldOfView    = this.principal.fieldOfView;
        cameraDoOlho.nearClipPlane  = this.principal.nearClipPlane;
        cameraDoOlho.farClipPlane   = this.principal.farClipPlane;
    }

    private void Update()
    {
        float decorrido = Time.time - inicio;
        if (principal == null || decorrido >= duracao + apagar)
        {
            Destroy(gameObject);
            return;
        }

        // Example: Surgir 0.15 at 0.075 s gives 0.5; with duracao 5 and apagar 2, at 6 s gives 1 -
        // 1/2 = 0.5. The 0.01 floor avoids division by zero.
        Aplicar(decorrido < Surgir ? decorrido / Surgir :
                decorrido <= duracao ? 1f : 1f - (decorrido - duracao) / Mathf.Max(0.01f, apagar));
    }

    private void Aplicar(float forca)
    {
        forca = Mathf.Clamp01(forca);
        Color a = espectral
            ? Color.Lerp(Color.white, cor, forca)
            : cor;
        // Non-spectral keeps pink and fades only alpha: 0.45 × 0.5 = 0.225.
        a.a = cor.a * forca;
        material.SetColor("_Color", a);

        if (espectral)
        {
            material.SetFloat("_RefractionIntensity", refracao * forca);
        }
    }

    // As cópias vivem nos corpos dos monstros, não neste objeto: são destruídas aqui, e as câmeras voltam a desenhar a camada.
    private void OnDestroy()
    {
        foreach (GameObject copia in copias)
        if (copia != null)
            Destroy(copia);

        foreach (Camera c in semACamada)
        if (c != null)
            c.cullingMask |= bitDaCamada;

        if (cameraDoOlho != null)
            Destroy(cameraDoOlho.gameObject);

        // The material from Comecar is destroyed here, so it must belong to this component alone.
        if (material != null)
            Destroy(material);
    }
}
