/*
 * Declares named delegate types for common callback signatures. Void ones take nothing, a bool,
 * ints, objects, a string or a string array. Others return bool, double, string or object, check
 * whether a switch can happen now, or return a GDI+ color, font or image.
 */
using System;

namespace DalleZo.Utility
{
    #region VoidFunction
    public delegate void VoidFunction();
    public delegate void VoidFunctionBool(bool b);
    public delegate void VoidFunctionInt(int i);
    public delegate void VoidFunctionIntInt(int i, int j);
    public delegate void VoidFunctionObjectParam(object o);
    public delegate void VoidFunctionObjectParams(object o1, object o2);
    public delegate void VoidFunctionString(string s);
    public delegate void VoidFunctionStringArray(string[] argv);
    #endregion

    #region ReturningFunction
    public delegate bool    BoolFunction();
    public delegate double  DoubleFunction();
    public delegate String  StringFunction();
    public delegate Object  ObjectFunction();

    #endregion

    #region IMP
    /// <summary>
    /// Returns true if switch could be preformed right now, false otherwise.
    /// </summary>
    public delegate bool CanSwitchDelegate();
    #endregion
    
    #region GDI
    /// <summary>
    /// System.Drawing types are written in full because this file imports only System.
    /// </summary>
    public delegate System.Drawing.Color ColorFunction();
    public delegate System.Drawing.Font FontFunction();
    public delegate System.Drawing.Image ImageFunction();
    #endregion
}
