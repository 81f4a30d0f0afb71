/*
 * Declares a contract that turns one input string into an output string.
 */
using System;

namespace SharpRaven.Logging
{
    public interface IFilter
    {
        String Filter(String input);
    }
}
