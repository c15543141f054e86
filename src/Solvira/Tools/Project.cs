/*
 * Gives static access to the project settings asset: a ProjectDataPointer loaded from Resources
 * under the name "ProjectDataPointer" refers to the ProjectData in use.
 */
using UnityEngine;
using LorreNix.Debugger;
using System;

namespace Solvira.Tools
{
    [ExecuteInEditMode]
    public class Project
    {
        private static ProjectDataPointer projectPointer = null;

        /// <summary>
        /// Runs once at runtime start; GetProjectPointer loads again on demand whenever the cached
        /// pointer is null.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void LoadProject()
        {
            projectPointer = Resources.Load <ProjectDataPointer>("ProjectDataPointer");
        }

        private static ProjectDataPointer GetProjectPointer()
        {
            if (projectPointer == null)
            {
                LoadProject();
            }

            return projectPointer;
        }

        /// <summary>
        /// Requires the pointer asset in a Resources folder; a missing asset leaves
        /// GetProjectPointer returning null.
        /// </summary>
        public static ProjectData Get()
        {
            return GetProjectPointer().project;
        }
    }

    /// <summary>
    /// Project settings asset created from the Solvira/ProjectData asset menu.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(fileName = "ProjectData", menuName = "Solvira/ProjectData", order = 1)]
    public class ProjectData : ScriptableObject
    {
        [Header("Informations")]
        public string applicationName = "ProductName";
        public Vector3Int version;
        public Texture2D icon;
        public string ModuleID;

        [Header("Legal informations")]
        public string uniqueDeviceIdentifier;
        public string appID;
        public string SolviraDataPath = "SolviraData";
    }

    [Serializable]
    public class ProjectDataPointer : ScriptableObject
    {
        [Header("Project Data pointer")]
        [SerializeField] public ProjectData project;
    }

    [System.Serializable]
    public class SoftwareInformation
    {
        public string version;
        public string moduleID;
    }
}
