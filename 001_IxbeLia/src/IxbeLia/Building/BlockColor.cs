/*
 * Holds one block's wall flag, type, paint byte, RGB vector and noise value.
 */
using Microsoft.Xna.Framework;

namespace IxbeLia.Building;

internal sealed class BlockColor
{
    public bool Wall;
    public ushort Type;
    public byte Paint;
    public Vector3 Rgb;
    public float Noise;
}
