/*
 * Three measurement units, in order: Meters, Inches and Feets.
 */
namespace Typhoon.Features.Measurement;

public enum Units
{
    Meters,
    Inches,
    Feets
}
