/*
 * Keeps a news story's body as one string, starting with the constructor's text and growing as
 * AppendText adds pieces to its end.
 */
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.KitSupport
{
    public class MDSNewsBody : DalleZo.Avalanche.News.NewsBody
    {
        private string myText;

        public MDSNewsBody(string text)
        {
            myText = text;
        }

        public void AppendText(string text)
        {
            // C# string concatenation treats null as empty, so a null start or a null piece adds
            // nothing.
            myText += text;
        }

        public string Text
        {
            get
            {
                return myText;
            }
        }

    }
}
