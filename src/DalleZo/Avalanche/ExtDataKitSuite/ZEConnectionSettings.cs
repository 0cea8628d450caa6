/*
 * Holds login and endpoint settings for a connection and round-trips them through XML child
 * elements. Equals compares all five values, and the Password value is transformed on write and
 * restored on read.
 */
using System;
using System.Xml.Linq;

using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ZEConnectionSettings
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string QueryURL { get; set; }
        public string SecurityURL { get; set; }
        public string CompanyID { get; set; }

        /// <summary>
        /// A null or an object of another type falls to reference equality, which is false here.
        /// Strings are compared by value.
        /// </summary>
        override public bool Equals(object obj)
        {
            if (!(obj is ZEConnectionSettings))
                return base.Equals(obj);
            var o = obj as ZEConnectionSettings;
            return UserName == o.UserName
                && Password == o.Password
                && QueryURL == o.QueryURL
                && SecurityURL == o.SecurityURL
                && CompanyID == o.CompanyID;
        }

        public void Serialize(XElement rootElement)
        {
            rootElement.Add(new XElement("Username", this.UserName));
            // Password is the only value transformed before storing. Deserialize applies the
            // matching inverse call.
            rootElement.Add(new XElement("Password", StringObfuscator.Obfuscate(this.Password)));
            rootElement.Add(new XElement("QueryURL", this.QueryURL));
            rootElement.Add(new XElement("SecurityURL", this.SecurityURL));
            rootElement.Add(new XElement("CompanyID", this.CompanyID));
        }

        /// <summary>
        /// The element names must match Serialize exactly, including "Username". A missing child
        /// makes Element return null, so reading Value throws.
        /// </summary>
        public static ZEConnectionSettings Deserialize(XElement element)
        {
            ZEConnectionSettings ret = new ZEConnectionSettings()
            {
                CompanyID = element.Element("CompanyID").Value,
                Password = StringObfuscator.Unobfuscate(element.Element("Password").Value),
                QueryURL = element.Element("QueryURL").Value,
                SecurityURL = element.Element("SecurityURL").Value,
                UserName = element.Element("Username").Value
            };

            return ret;
        }
    }
}
