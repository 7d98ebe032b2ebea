using System;

namespace ALBELOR.Math
{
    /// <summary>
    /// Constants used to express notations of expressions.
    /// </summary>
    [Flags]
    public enum Notations
    {
        /// <summary>
        /// In fix notation an operator is written in between parameters.
        /// For example: 1 + 1
        /// </summary>
        Infix = 1,
        /// <summary>
        /// In prefix notation an operator is written in front of the parameters.
        /// For example sin x.
        /// </summary>
        Prefix = 2,
        /// <summary>
        /// In suffix notation an operator is written after the parameters.
        /// For example: 3 4 -
        /// </summary>
        Suffix = Notations.Prefix << 1,
        /// <summary>
        /// Functions use brakets and parenthesis to form the notation.
        /// For example: min(3, 4)
        /// </summary>
        Function = Notations.Suffix << 1
    }

    /// <summary>
    /// Id is typed object, so any value fits; the interface sets no rule about uniqueness or null.
    /// </summary>
    public interface IObjectWithId
    {
        /// <summary>
        /// Gets or sets the id of the object.
        /// This can be used to identify an object.
        /// </summary>
        object Id { get; set; }
    }
}
