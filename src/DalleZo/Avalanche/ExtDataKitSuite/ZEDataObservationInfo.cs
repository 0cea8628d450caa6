/*
 * Describes one column of an outside data source, built either directly or from a tab-separated
 * line by Parse, and turns its database type name into a .NET type through CSType. Parse trims
 * every field and passes fields three to seven to the constructor in order.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using DalleZo.Utility;

    public class ZEDataObservationInfo
    {
        public string DataSourceName { get; set; }
        public string ObjectDisplayName { get; set; }
        public string ColumnName { get; set; }
        public string ColumnDisplayName { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Recomputed on each read from the database type name.
        /// </summary>
        public Type CSType { get { return ConvertToCSType(Type);} }

        /// <summary>
        /// The match is exact and case-sensitive, so "number" falls through to object; Parse trims
        /// its fields, but a value set directly is not trimmed.
        /// </summary>
        private Type ConvertToCSType(string Type)
        {
            switch (Type)
            {
                case "NUMBER":
                    return typeof(double);
                case "INTEGER":
                    return typeof(int);
                case "VARCHAR2":
                    return typeof(string);
                case "DATE":
                    return typeof(DateTime);
                case "TIMESTAMP":
                    return typeof(DateTime);
                default:
                    // Unknown type names, including null, map to object.
                    return typeof(object);
            }
        }

        public ZEDataObservationInfo(string dataSourceName, string objectDisplayName, string columnName, string columnDisplayName, string type)
        {
            DataSourceName = dataSourceName;
            ObjectDisplayName = objectDisplayName;
            ColumnName = columnName;
            ColumnDisplayName = columnDisplayName;
            Type = type;
        }

        /// <summary>
        /// Expects exactly seven tab-separated fields; the first two are ignored and any other
        /// count returns null instead of throwing.
        /// </summary>
        public static ZEDataObservationInfo Parse(string text)
        {
            // Split keeps empty fields, so two adjacent tabs still count as a field.
            string[] parts = text.Split('\t');
            List<string> trimmedParts = parts.Select(t => t.Trim()).ToList();

            // For example, "a\tb\tsrc\tobj\tcol\tCol\tNUMBER" has seven fields, giving
            // DataSourceName "src" and Type "NUMBER", which maps to double.
            if (trimmedParts.Count != 7)
            {
                return null;
            }

            return new ZEDataObservationInfo(
                trimmedParts[2],
                trimmedParts[3],
                trimmedParts[4],
                trimmedParts[5],
                trimmedParts[6]);
        }
    }
}
