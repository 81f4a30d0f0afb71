/*
 * Declares a contract that takes one string and returns a scrubbed string.
 */
using System;

namespace SharpRaven.Logging
{
    public interface IScrubber
    {
        String Scrub(String input);
    }
}
