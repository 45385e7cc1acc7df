/*
 * Declares an exception type that carries no message or extra data.
 */
using System;
using NEAT.Genetics;


namespace NEAT.Evolution
{
    public class BadBirthFunctionException : Exception
    {
        #region Constructors
        public BadBirthFunctionException()
        { }
        #endregion Constructors
    }
}
