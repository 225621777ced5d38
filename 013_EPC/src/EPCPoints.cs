/*
 * Exposes a point array as a buffer set; both counts are its length and Consume returns the whole
 * array.
 */
using PointCloud.Data;
using PointCloud.Data.DataTypes;

namespace EPC;

public class EPCPoints : IValueBufferSet
{
    internal CloudPoint[] Data;

    public EPCPoints(CloudPoint[] data)
    {
        Data = data;
    }

    public int Count => Data.Length;

    public int CountMin => Data.Length;

    public CloudPoint[] Consume(int n)
    {
        return Data;
    }
}
