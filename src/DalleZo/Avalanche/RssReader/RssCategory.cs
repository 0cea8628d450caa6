/*
 * Holds a feed category's id, name and description and reads and writes them as a "category" XML
 * element. One ReadOrWrite method serves both directions, so reading and writing always handle the
 * same fields in the same order. Two shared instances with negative ids, All and Unassigned, mark
 * the special categories that IsSpecial detects.
 */
using System;

using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
    public class RssCategory : IRssObject, IEasyXmlSymmetricTarget
    {
        public const string XML_NAME = "category";

        /// <summary>
        /// IsSpecial is true for any negative id, including categories loaded with a negative id.
        /// </summary>
        public static readonly RssCategory All = new RssCategory(-1, "[ALL]", "All Channels");
        public static readonly RssCategory Unassigned = new RssCategory(-2, "[UNASSIGNED]", "Unassigned Channels");

        //------------------------------------------------------------------------
        public RssCategory(EasyXmlReader rd)
        {
            // Parse calls this after entering the category node, so the reader is already
            // positioned inside it.
            ReadOrWrite(rd);
        }
        public RssCategory(int id, string name, string description)
        {
            myId = id;
            myName = name;
            myDescription = description;
        }
        //------------------------------------------------------------------------
        public int Id
        {
          get
          {
            return myId;
          }
        }

        public string Name
        {
          get
          {
            return myName;
          }
        }

        public string Description
        {
          get
          {
            return myDescription;
          }
        }

        public bool IsSpecial
        {
            get
            {
                return (myId < 0);
            }
        }

        //------------------------------------------------------------------------
        public void ReadOrWrite(IEasyXmlSymmetricRW rw)
        {
            // The id and name are attributes and the description is the element's text; the same
            // calls read or write depending on rw.
            rw.RWAttribute("id", ref myId);
            rw.RWAttribute("name", ref myName);
            rw.RWValue(ref myDescription);
        }

        //------------------------------------------------------------------------
        public static RssCategory Parse(EasyXmlReader rd)
        {
            // When AutoReadNode yields null, Parse returns null without creating a category.
            // Otherwise the handle is disposed after the fields are read.
            using (System.IDisposable t = rd.AutoReadNode(XML_NAME))
            {
                if (t != null)
                {
                    return (new RssCategory(rd));
                }
                return null;
            }
        }
        
        public static void Write(EasyXmlWriter wr, RssCategory cat)
        {
            // A null category writes nothing.
            if (cat != null)
            {
                using (wr.AutoWriteNode(XML_NAME))
                {
                    cat.ReadOrWrite(wr);
                }
            }
        }

        //------------------------------------------------------------------------
        
        private int myId;
        private string myName;
        private string myDescription;
    }
}
