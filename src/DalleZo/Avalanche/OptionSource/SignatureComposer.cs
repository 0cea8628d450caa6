/*
 * Builds a semicolon-separated signature by appending values in call order, each Add returning the
 * composer so calls can be chained. A separator goes before every value except the first, and a
 * null string or NaN double still takes a position as an empty part, keeping indexes aligned for
 * SignatureAnalyzer. Prices and volatilities are written as their double value and modes as their
 * Id or Name.
 */
using System.Text;
using DalleZo.Avalanche.OptionSourceAnalytics;

namespace DalleZo.Avalanche.OptionSource
{
    internal class SignatureComposer
    {
        public SignatureComposer Add(string s)
        {
            // myIndex counts values added so far; a null string still advances it, so Add(null)
            // followed by Add("x") gives ";x".
            if (myIndex > 0)
                mySB.Append(';');
            if (s != null)
                mySB.Append(s);
            myIndex++;
            return this;
        }

        public SignatureComposer Add(int i)
        {
            return Add(i.ToString());
        }

        public SignatureComposer Add(long l)
        {
            return Add(l.ToString());
        }

        public SignatureComposer Add(bool b)
        {
            return Add(b.ToString());
        }

        public SignatureComposer Add(double d)
        {
            // NaN is written as an empty part, which SignatureAnalyzer reads back as its NaN or
            // UNDEFINED default.
            return double.IsNaN(d) ? Add("") : Add(d.ToString());
        }

        public SignatureComposer Add(Price p)
        {
            return Add(p.AsDouble);
        }

        public SignatureComposer Add(OSTheoreticalPriceMode pm)
        {
            return Add(pm.Id);
        }

        public SignatureComposer Add(OSOptionSelectionMode osm)
        {
            return Add(osm.Name);
        }

        public SignatureComposer Add(TVolatility v)
        {
            return Add(v.DoubleValue);
        }

        public string Text
        {
            get { return mySB.ToString(); }
        }

        private StringBuilder mySB = new StringBuilder();

        private int myIndex = 0;
    }
}
