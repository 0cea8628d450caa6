/*
 * Holds the tokens an expression is split into: each item pairs a kind with its source text, and
 * the collection keeps them in order together with the parser's verdict on whether the sequence is
 * valid.
 */
using System;
using System.Collections.Generic;

namespace DalleZo.Utility
{
    public struct ExpressionItem
    {
        public enum ItemType
        {
            NotRecognized,
            EndOfExpression,
            OpenBracket,
            CloseBracket,
            /// <summary>
            /// Operator marks a '+' or '-' that could be either a sign or a binary operator until
            /// the parser resolves it.
            /// </summary>
            Operator,

            UnaryOperator,
            BinaryOperator,

            Constant,
            Symbol
        };

        public ExpressionItem(ItemType type, string val)
        {
            Type = type;
            Value = val;
        }

        public ItemType Type;
        public string Value;
    };

    public class ExpressionItemCollection : System.Collections.CollectionBase
    {
        public ExpressionItemCollection()
        {
        }

        public void Add(ExpressionItem item)
        {
            List.Add(item);
        }

        public ExpressionItem this[int index]
        {
            get
            {
                return (ExpressionItem)List[index];
            }
        }

        /// <summary>
        /// Returns each distinct symbol text once, in order of first appearance, compared as exact
        /// strings.
        /// </summary>
        public System.Collections.Specialized.StringCollection GetSymbols()
        {
            System.Collections.Specialized.StringCollection symList =
                new System.Collections.Specialized.StringCollection();

            foreach (object curObj in List)
            {
                ExpressionItem exprItem = (ExpressionItem)curObj;

                if (exprItem.Type == ExpressionItem.ItemType.Symbol
                    && !symList.Contains(exprItem.Value))
                    symList.Add(exprItem.Value);
            }

            return symList;
        }

        /// <summary>
        /// Set by ExpressionParser after parsing; StatusText explains a false Status.
        /// </summary>
        public bool Status = true;
        public string StatusText = "";
    }
}
