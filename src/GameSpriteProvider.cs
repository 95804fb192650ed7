/*
 * Cuts the game's sprites out of one atlas texture in Awake and hands them out through getters, so
 * scripts that read them in Start get sprites that are already built.
 */
using UnityEngine;



public class GameSpriteProvider : MonoBehaviour
{

    public Texture2D itsTexture;

    private Sprite[] itsTileNumber = new Sprite[9];
    private Sprite itsTileFrame;
    private Sprite itsTurnButton;
    private Sprite itsTitle;
    private Sprite itsResult;
    private Sprite itsSolverGuide;


    private void Awake()
    {

        Rect theRect;
        Vector2 theCenter = new Vector2(0.5f, 0.5f);
        int xx, yy;

        // Tile i comes from a 256-pixel cell at column i%3 and row 3-i/3, counted from the texture
        // bottom. Tile 0 starts at (16,784) and tile 8 at (528,272); the 16-pixel inset leaves a
        // 224-pixel square.
        for (int i = 0; i < 9; i++)
        {

            xx = i % 3;
            yy = 3 - i / 3;

            theRect = new Rect(xx * 256 + 16, yy * 256 + 16, 224, 224);
            // At 240 pixels per unit, a 224-pixel tile spans about 0.93 units, inside the one-unit
            // frame.
            itsTileNumber[i] = Sprite.Create(itsTexture, theRect, theCenter, 240);

        }

        
        itsTileFrame = Sprite.Create(itsTexture, new Rect(776, 776, 240, 240), theCenter, 240);
        itsTurnButton = Sprite.Create(itsTexture, new Rect(824, 568, 144, 144), theCenter, 240);
        
        itsTitle = Sprite.Create(itsTexture, new Rect(0, 0, 512, 128), theCenter, 240);
        // 120 pixels per unit makes this 240-pixel sprite two units wide.
        itsResult = Sprite.Create(itsTexture, new Rect(776, 264, 240, 240), theCenter, 120);
        itsSolverGuide = Sprite.Create(itsTexture, new Rect(770, 2, 60, 60), theCenter, 240);

    }


    public Sprite GetTileNumber(int theIndex) { return itsTileNumber[theIndex]; }
    public Sprite GetTileFrame() { return itsTileFrame; }
    public Sprite GetTurnButton() { return itsTurnButton; }
    public Sprite GetTitle() { return itsTitle; }
    public Sprite GetResult() { return itsResult; }
    public Sprite GetSolverGuide() { return itsSolverGuide; }




}
