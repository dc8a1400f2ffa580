/*
 * Base type that gives every web file entry its target file name.
 */
using System;

namespace OEMConfigurator
{
    public class WebFile
    {
        public String Filename { get; set; }
    }
}
