using System;

namespace TraceApp.Model.Attributes
{
    /// <summary>
    /// Marks a table model whose table is created when the app installs its database.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ShouldCreateOnInstallAttribute : Attribute
    {
        public ShouldCreateOnInstallAttribute(bool shouldCreate = true)
        {
            ShouldCreate = shouldCreate;
        }

        public bool ShouldCreate { get; }
    }

    /// <summary>
    /// Marks a table model whose table is dropped and created again when the asset list is cleaned
    /// up (a change of region or licence).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ShouldDeleteOnAssetListCleanUpAttribute : Attribute
    {
        public ShouldDeleteOnAssetListCleanUpAttribute(bool shouldBeDeleted = true)
        {
            ShouldBeDeleted = shouldBeDeleted;
        }

        public bool ShouldBeDeleted { get; }
    }

    /// <summary>
    /// Display text of an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>
    /// Names the code format a decoder reads; DecoderFactory finds decoders by name and version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DecoderTypeAttribute : Attribute
    {
        public DecoderTypeAttribute(string decoderName, int version = 1)
        {
            DecoderName = decoderName;
            Version = version;
        }

        public string DecoderName { get; }

        public int Version { get; }
    }
}
