using System;
using System.Collections.Generic;

namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Provides collection of parameters and default values of a transformation or a projection. 
    /// </summary>
    /// <remarks>
    /// During construction of the geographic transformation or projection parameters can be changed.
    /// </remarks>
    public interface IParameterInfo
    {
        /// <summary>
        /// Gets the number of parameters.
        /// </summary>
        int NumParameters
        {
            // Counts the parameters. DefaultParameters returns the default set, while Parameters
            // holds the list in use.
            get;
        }

        /// <summary>
        /// Gets parameter information. Parameters have a default value, unit, minimum value, maximum value, and alias
        /// </summary>
        /// <returns></returns>
        Parameter[] DefaultParameters();

        /// <summary>
        /// Gets/Sets custom-tailored transformation parameter list.
        /// </summary>
        List<Parameter> Parameters
        {
            get;
            // The Parameters list can be replaced, and per the remarks it may change during
            // construction, so read it after setup.
            set;
        }

        /// <summary>
        /// Get Parameter by name
        /// </summary>
        /// <param name="name">Name of Parameter</param>
        /// <returns></returns>
        Parameter GetParameterByName(String name);
    }
}
