// Stand-in for the Unity engine (UnityEngine): LayerMask, a bit mask of layers set in the scene.
namespace UnityEngine
{
    public struct LayerMask
    {
        private int bits;

        public static implicit operator int(LayerMask mask) => mask.bits;
        public static implicit operator LayerMask(int bits) => new LayerMask { bits = bits };
    }
}
