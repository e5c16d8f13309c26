using System;

namespace WelmeRel.Reporting.v3.StyleClasses
{
    /// <summary>
    /// Defines a possible border style.
    /// </summary>
    public enum BorderStyles
    {
        /// <summary>
        /// No border drawn.
        /// </summary>
        None,   //Ooops no border
        Solid,  //____________
        Dotted, //............
        Double, //=============
        Dashed  //- - - - - - -
    }


    /// <summary>
    /// Defines possible alignments.
    /// </summary>
    public enum Alignments
    {
        Top,
        Left,
        Right,
        Bottom,
        Center
    }

    /// <summary>
    /// This enumeration defines valid table header types.
    /// </summary>
    public enum HeaderType
    {
        ReportHeader,
        TableHeader
    }
}
