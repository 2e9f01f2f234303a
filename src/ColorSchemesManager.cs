/*
 * Parses background and lighting colour schemes from a text resource into a lazily created
 * singleton list and hands them out by index or at random. Each data row becomes one
 * ColorSchemeDefinition holding a gradient plus several colours. The list keeps file order, so
 * indexes from GetRandomColorSchemeIndex match GetColorSceheme. InitializeManager must run first,
 * because the list only exists after reading.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorSchemeDefinition
{
    public Gradient BgGradient { get; set; }
    public Color PlatformColor { get; set; }
    public Color MainLight { get; set; }
    public Color PointLight { get; set; }
    public Color UIColor { get; set; }
    public bool InverseBg { get; set; }
    public Color DynamicColor { get; set; }
}

public class ColorSchemesManager
{
    static ColorSchemesManager instance = null;

    private List<ColorSchemeDefinition> mSchemes;

    private ColorSchemesManager() { }

    public static ColorSchemesManager GetInstance()
    {
        if (instance == null)
        {
            instance = new ColorSchemesManager();
        }

        return instance;
    }

    public void InitializeManager()
    {
        this.ReadSchemesFile();
    }

    private void ReadSchemesFile()
    {
        mSchemes = new List<ColorSchemeDefinition>();
        TextAsset txtAssets = Resources.Load<TextAsset>("Data/ColorSchemesFinal");
        string txt = txtAssets.text;

        string[] lines = txt.Split('\n');
        // Row 0 is a header. Columns are gradient;platform;main light;point light;UI;inverse
        // flag;dynamic colour, with colours written as hex without '#'.
        for (int i = 1; i < lines.Length; i++)
        {
            ColorSchemeDefinition colorScheme = new ColorSchemeDefinition();
            var tokens = lines[i].Trim().Split(';');
            // Rows with fewer than four fields are skipped, but the columns up to index 6 are
            // still read for the rest.
            if (tokens.Length < 4)
                continue;
            string gradStr = tokens[0].Trim();
            // The gradient is a list of space-separated "hex-percent" stops. For example,
            // "000000-0 FFFFFF-100" gives black at 0 and white at 1, all fully opaque.
            var gradientTokens = gradStr.Split(' ');
            Gradient bgGradient = new Gradient();
            List<GradientColorKey> colorKeys = new List<GradientColorKey>();
            List<GradientAlphaKey> alphaKeys = new List<GradientAlphaKey>();
            for (int j = 0; j < gradientTokens.Length; j++)
            {
                var gradientToken = gradientTokens[j].Split('-');
                string col = gradientToken[0].Trim();
                int perc = int.Parse(gradientToken[1].Trim());
                Color gradientCol = new Color();
                // The result flag is ignored, so an unreadable colour does not skip the row.
                ColorUtility.TryParseHtmlString("#" + col, out gradientCol);
                float fp = perc / 100.0f;
                var grdCol = new GradientColorKey(gradientCol, fp);
                var grdAlpha = new GradientAlphaKey(1.0f, fp);
                colorKeys.Add(grdCol);
                alphaKeys.Add(grdAlpha);
            }
            bgGradient.SetKeys(colorKeys.ToArray(), alphaKeys.ToArray());

            Color platformCol = new Color();
            ColorUtility.TryParseHtmlString("#" + tokens[1].Trim(), out platformCol);
            Color mainLight = new Color();
            ColorUtility.TryParseHtmlString("#" + tokens[2].Trim(), out mainLight);
            Color pointLight = new Color();
            ColorUtility.TryParseHtmlString("#" + tokens[3].Trim(), out pointLight);
            Color uiCol = new Color();
            ColorUtility.TryParseHtmlString("#" + tokens[4].Trim(), out uiCol);
            // Only the value 1 sets the inverse flag; any other integer clears it.
            bool inverseBg = int.Parse(tokens[5].Trim()) == 1 ? true : false;
            Color dynColor = new Color();
            ColorUtility.TryParseHtmlString("#" + tokens[6].Trim(), out dynColor);

            colorScheme.BgGradient = bgGradient;
            colorScheme.PlatformColor = platformCol;
            colorScheme.MainLight = mainLight;
            colorScheme.PointLight = pointLight;
            colorScheme.UIColor = uiCol;
            colorScheme.InverseBg = inverseBg;
            colorScheme.DynamicColor = dynColor;
            mSchemes.Add(colorScheme);
        }
    }   

    public ColorSchemeDefinition GetRandomColorScheme()
    {
        // The integer Range excludes its upper bound, so the index falls in 0..Count-1.
        int mode = UnityEngine.Random.Range(0, mSchemes.Count);
        return mSchemes[mode];
    }

    public int GetRandomColorSchemeIndex(int _curIndex)
    {
        int mode = UnityEngine.Random.Range(0, mSchemes.Count);
        // Redraws until the index differs from the current one, so a different scheme comes back
        // whenever there are at least two.
        while (mode == _curIndex)
        {
            mode = UnityEngine.Random.Range(0, mSchemes.Count);
        }
        return mode;
    }

    public ColorSchemeDefinition GetColorSceheme(int _id)
    {
        // The index is the position among stored rows, after skipped rows are left out.
        return mSchemes[_id];
    }
}
