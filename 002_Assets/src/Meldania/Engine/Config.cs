using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Meldania.Engine
{
    // Settings of a [Config] class: the section named after the class in the build's settings file (ThapsterConfig.json), else its defaults.
    public static class Config
    {
        public static T Find<T>() where T : new()
        {
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, ThapsterConfig.FileName)));
            JToken section = settings[typeof(T).Name];
            return section == null ? new T() : JsonUtility.FromJson<T>(section.ToString());
        }
    }
}
