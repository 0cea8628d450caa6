/*
 * Holds a study's output format in one object field, either as a data source name or as a count of
 * decimals.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    public struct FormattingSpecification
    {
        /// <summary>
        /// Two typed XmlElement attributes let XmlSerializer write Value as either an int element
        /// or a string element.
        /// </summary>
        [XmlElement(typeof(int))]
        [XmlElement(typeof(string))]
        public Object Value;

        public FormattingSpecification(string dataSourceName)
        {
            Value = dataSourceName;
        }

        public FormattingSpecification(int numDecimals)
        {
            Value = numDecimals;
        }
    }
}
