/*
 * Applies the configured render mode to the Quilt component on the same GameObject during Awake,
 * translating the application's mode into the Quilt's own enum.
 */
using System;
using General;
using UnityEngine;

namespace General
{
    public class QuiltRuntimeConfig : MonoBehaviour
    {
        private static HoloPlay.Quilt.HLRenderMode RenderMode
        {
            get
            {
                // Perspective has no Quilt counterpart and is shown as plain 2D. Any unlisted
                // value throws, which makes Awake fail.
                switch (Config.renderMode)
                {
                    case Config.RenderMode.Render2D:
                    case Config.RenderMode.RenderPerspective:
                        return HoloPlay.Quilt.HLRenderMode.Render2D;
                    case Config.RenderMode.RenderQuilt:
                        return HoloPlay.Quilt.HLRenderMode.RenderQuilt;
                    case Config.RenderMode.RenderLenticular:
                        return HoloPlay.Quilt.HLRenderMode.RenderLenticular;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        void Awake()
        {
            // A Quilt must be on this GameObject, otherwise the next call fails.
            var quilt = GetComponent<HoloPlay.Quilt>();
            quilt.setRenderMode(RenderMode);
        }
    }
}
