// Stand-in for the outside library's fraction (shutter speeds such as 1/100).
namespace SoldeNia.Core.Models
{
    public sealed class Fraction
    {
        public Fraction(long numerator, long denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public long Numerator { get; }

        public long Denominator { get; }

        public override bool Equals(object obj) => obj is Fraction f && f.Numerator == Numerator && f.Denominator == Denominator;

        public override int GetHashCode() => (Numerator * 397 ^ Denominator).GetHashCode();
    }
}
