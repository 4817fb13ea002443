// Stand-in for TPSprite, the sprite-sheet plug-in that shows the result screen's stars: its
// animation's GoToAndStop shows one frame of the sheet and stops. Nothing is drawn.
using UnityEngine;

public class TPSprite : MonoBehaviour
{
    public TPSpriteAnimation anim = new TPSpriteAnimation();
}

public class TPSpriteAnimation
{
    public int frame;

    public void GoToAndStop(int frame) => this.frame = frame;
}
