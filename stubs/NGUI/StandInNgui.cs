// The host's side of the NGUI stand-in: a pointer the tests drive through UICamera's steps
// (a click, or a drag and drop frame by frame) and atlases with sprite sizes for the blank art.
using System;
using UnityEngine;

namespace StandIn
{
    public static class Ngui
    {
        /// <summary>Presses and lets go of the object: OnPress(true), OnPress(false), OnClick.</summary>
        public static void Click(GameObject go)
        {
            UICamera.HostPress(go);
            UICamera.HostRelease(go);
        }

        /// <summary>
        /// Drags the object as a finger would: presses it, runs a frame, moves the pointer in
        /// equal steps toward where the world point shows on screen (a frame after each), lets go
        /// over whatever lies there (OnDragEnd, OnPress(false), OnDrop on that object) and runs a
        /// last frame, in which grids and tables lay out what moved.
        /// </summary>
        public static void Drag(GameObject go, Vector3 toWorldPosition, int frames = 10)
        {
            if (frames < 1) throw new ArgumentOutOfRangeException(nameof(frames));
            var cam = UICamera.CameraFor(go);
            if (cam == null) throw new InvalidOperationException("No camera shows " + go.name + ": add a Camera with a UICamera.");
            UICamera.HostPress(go);
            Host.Step();
            Vector2 from = UICamera.HostPosition;
            Vector2 to = cam.WorldToScreenPoint(toWorldPosition);
            for (int i = 1; i <= frames; i++)
            {
                UICamera.HostMove(Vector2.Lerp(from, to, (float)i / frames));
                Host.Step();
            }
            UICamera.HostRelease(null);
            Host.Step();
        }

        /// <summary>Builds an atlas asset (register it with Host.RegisterResource to load it by name):
        /// its texture, and the sizes MakePixelPerfect gives its sprites.</summary>
        public static UIAtlas Atlas(string name, Texture texture, params (string sprite, int width, int height)[] sprites)
        {
            UIAtlas atlas = null;
            Host.Prefab(name, go => atlas = go.AddComponent<UIAtlas>());
            atlas.mTexture = texture;
            foreach (var s in sprites) atlas.sprites[s.sprite] = (s.width, s.height);
            return atlas;
        }
    }
}
