/*
 * Two enums that give video quality and poster size numeric values.
 */
namespace Anilibria;

public enum VideoQuality
{
    fhd = 0,
    hd = 1,
    sd = 2
}

public enum PosterSize
{
    small = 0,
    medium = 1,
    original = 2
}
