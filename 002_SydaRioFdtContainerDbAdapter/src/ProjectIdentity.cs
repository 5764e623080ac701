/*
 * Holds a project's name, id and major and minor version, none of which can be changed after
 * construction. The three-argument constructor generates a new random id. The four-argument
 * constructor keeps the id it is given.
 */
using System;
using OEMFDTContainer.Runtime;
using SydaRio.FdtContainer.DbAdapter.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal class ProjectIdentity
    {
        public ProjectIdentity(string name, int majorVersion, int minorVersion)
        {
            Name = name;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            // Each call gets a new Guid, so two identities built from the same name and versions
            // still differ.
            Id = Guid.NewGuid();
        }

        public ProjectIdentity(string name, Guid id, int majorVersion, int minorVersion)
        {
            Name = name;
            Id = id;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public string Name
        {
            get;
            private set;
        }

        public Guid Id
        {
            get;
            private set;
        }

        public int MajorVersion
        {
            get;
            private set;
        }

        public int MinorVersion
        {
            get;
            private set;
        }
    }
}
