// A stand-in for MiroVel.ImageMetadata (image metadata reading), handing on to MetadataExtractor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace MiroVel.ImageMetadata
{
    /// <summary>The metadata of one image: one directory of tags per kind (EXIF, JPEG).</summary>
    public class Metadata
    {
        private readonly List<Directory> directories = new List<Directory>();

        /// <summary>The directory of that type, added empty if the metadata has none yet.</summary>
        public Directory GetDirectory(Type type)
        {
            foreach (Directory dir in directories)
                if (dir.GetType() == type)
                    return dir;

            Directory created = (Directory)Activator.CreateInstance(type);
            directories.Add(created);
            return created;
        }

        public int GetDirectoryCount()
        {
            return directories.Count;
        }

        /// <summary>The directories, in the order they were added.</summary>
        public IEnumerable<Directory> DirectoryList
        {
            get { return directories.AsReadOnly(); }
        }
    }

    /// <summary>A set of tags, each a number with a value, kept in the order they were set.</summary>
    public abstract class Directory
    {
        private readonly List<int> order = new List<int>();
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        /// <summary>Sets the tag's value (a string, number, Rational, array, ...).</summary>
        public void SetObject(int tagType, object value)
        {
            if (!values.ContainsKey(tagType))
                order.Add(tagType);
            values[tagType] = value;
        }

        /// <summary>The tag's value, or null if it is not set.</summary>
        public object GetObject(int tagType)
        {
            object value;
            return values.TryGetValue(tagType, out value) ? value : null;
        }

        /// <summary>The set tags (each a Tag), in the order they were set.</summary>
        public IEnumerator GetTagIterator()
        {
            List<Tag> tags = new List<Tag>(order.Count);
            foreach (int tagType in order)
                tags.Add(new Tag(tagType, this));
            return tags.GetEnumerator();
        }

        /// <summary>The tag's name, "Unknown tag (0x....)" for a number the directory doesn't know.</summary>
        internal abstract string GetTagName(int tagType);
    }

    /// <summary>One tag of a directory.</summary>
    public class Tag
    {
        private readonly int tagType;
        private readonly Directory directory;

        public Tag(int tagType, Directory directory)
        {
            this.tagType = tagType;
            this.directory = directory;
        }

        public string GetTagName()
        {
            return directory.GetTagName(tagType);
        }

        public int GetTagType()
        {
            return tagType;
        }
    }

    /// <summary>
    /// Reads an image's metadata (JPEG, TIFF, PNG, ... as MetadataExtractor reads them): the EXIF tags
    /// of the main image (IFD0 and the EXIF sub-IFD) go into one Exif.ExifDirectory, the JPEG frame's
    /// tags into Jpeg.JpegDirectory; other directories are left out. Strings come back as string,
    /// rationals as Lang.Rational (arrays as Lang.Rational[]), JPEG components as Jpeg.JpegComponent,
    /// numbers and other arrays as they are.
    /// </summary>
    public static class ImageMetadataReader
    {
        public static Metadata ReadMetadata(Stream stream)
        {
            return FromDirectories(MetadataExtractor.ImageMetadataReader.ReadMetadata(stream));
        }

        private static Metadata FromDirectories(IEnumerable<MetadataExtractor.Directory> read)
        {
            Metadata metadata = new Metadata();
            foreach (MetadataExtractor.Directory source in read)
            {
                Type target;
                if (source is MetadataExtractor.Formats.Exif.ExifIfd0Directory || source is MetadataExtractor.Formats.Exif.ExifSubIfdDirectory)
                    target = typeof(Exif.ExifDirectory);
                else if (source is MetadataExtractor.Formats.Jpeg.JpegDirectory)
                    target = typeof(Jpeg.JpegDirectory);
                else
                    continue;

                Directory dir = metadata.GetDirectory(target);
                foreach (MetadataExtractor.Tag tag in source.Tags)
                {
                    object value = Convert(source.GetObject(tag.Type));
                    // A tag that both IFD0 and the sub-IFD hold keeps IFD0's value.
                    if (value != null && dir.GetObject(tag.Type) == null)
                        dir.SetObject(tag.Type, value);
                }
            }
            return metadata;
        }

        private static object Convert(object value)
        {
            if (value is MetadataExtractor.StringValue)
                return value.ToString();
            if (value is MetadataExtractor.StringValue[])
                return Array.ConvertAll((MetadataExtractor.StringValue[])value, s => s.ToString());
            if (value is MetadataExtractor.Rational)
                return ToRational((MetadataExtractor.Rational)value);
            if (value is MetadataExtractor.Rational[])
                return Array.ConvertAll((MetadataExtractor.Rational[])value, ToRational);
            MetadataExtractor.Formats.Jpeg.JpegComponent component = value as MetadataExtractor.Formats.Jpeg.JpegComponent;
            if (component != null)
                return new Jpeg.JpegComponent(component.Id,
                    (component.HorizontalSamplingFactor << 4) | component.VerticalSamplingFactor,
                    component.QuantizationTableNumber);
            return value;
        }

        private static Lang.Rational ToRational(MetadataExtractor.Rational r)
        {
            return new Lang.Rational(r.Numerator, r.Denominator);
        }
    }
}
