/*
 * Declares contracts for XML persistence. A target either has separate read and write methods, or
 * has one ReadOrWrite method that passes values, child nodes and attributes through
 * IEasyXmlSymmetricRW by ref, so a single method serves both directions.
 */
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace DalleZo.Utility
{
    #region EasyXml
    public interface IEasyXmlTarget
    {
        void Read(EasyXmlReader rd);
        void Write(EasyXmlWriter wr);
    }

    public interface IEasyXmlSymmetricTarget
    {
        void ReadOrWrite(IEasyXmlSymmetricRW rw);
    }

    public interface IEasyXmlSymmetricRW
    {
        void RWValue(ref string nodeValue);
        void RWValue(ref int nodeIntValue);

        void RWNode(string nodeName, ref string nodeValue);
        void RWNode(string nodeName, ref int nodeIntValue);
        void RWNode(string nodeName, IEasyXmlTarget target);
        void RWNode(string nodeName, IEasyXmlSymmetricTarget target);

        void RWAttribute(string attrName, ref string attrValue);
        void RWAttribute(string attrName, ref int attrIntValue);
    }
    #endregion
}
