/*
 * Serializable pair of strings that holds a version and a build.
 */
using System;
using UnityEngine;

namespace AppInfoManager
{
    [Serializable]
    public class VersionData
    {
        public string version;
        public string build;
    }
}
