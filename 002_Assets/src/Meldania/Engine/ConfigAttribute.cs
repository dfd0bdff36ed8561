using System;

namespace Meldania.Engine
{
    // Marks a settings class that Config.Find reads from the build's settings file.
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigAttribute : Attribute
    {
    }
}
