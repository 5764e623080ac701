using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Retrieves the index of a system's or an external icon in an ImageList.
    /// If not already present in the list, the icon(s) are loaded from file. 
    /// </summary>
    internal class IconDataSearch
    {
        private class IconData
        {
            internal IconData(string file, int index)
            {
                m_file = file;
                m_index = index;
            }
            internal string File
            {
                get { return m_file; }
            }
            internal int Index
            {
                get { return m_index; }
            }

            private string m_file;
            private int m_index;
        }

        /// <summary>
        /// Maps an icon file path to its image position, so each file is loaded only once. Paths
        /// are compared as exact strings.
        /// </summary>
        ArrayList m_externalIcons;
        ImageList m_stdImageList;

        public IconDataSearch(ImageList list)
        {
            m_stdImageList = list;
            m_externalIcons = new ArrayList();
        }

        /// <summary>
        /// Returns -1 for an empty path, a missing file, or a file that Icon rejects with
        /// ArgumentException.
        /// </summary>
        public int GetImageIndex(String iconFile)
        {
            if (String.IsNullOrEmpty(iconFile) == true)
            {
                return -1;
            }

            foreach (IconData iconData in m_externalIcons)
            {
                if (iconFile == iconData.File)
                {
                    return iconData.Index;
                }
            }

            if (File.Exists(iconFile) == false)
            {
                return -1;
            }

            try
            {
                int index;
                using (Icon icon = new Icon(iconFile))
                {
                    // Count is read before Add, so it equals the new image's position.
                    index = m_stdImageList.Images.Count;
                    // we need to produce an icon image with the correct size of the image list. 
                    // we can not simply use Add() because of protection of the icon in the image list.
                    // The image list keeps its own copy, so the sized icon is released here.
                    using (Icon sizedIcon = new Icon(icon, m_stdImageList.ImageSize))
                    {
                        m_stdImageList.Images.Add(sizedIcon);
                    }
                }
                // A file is recorded only after it is added successfully. A failed file is tried
                // again on every call.
                m_externalIcons.Add(new IconData(iconFile, index));

                return index;
            }
            catch (ArgumentException)
            {
            }
            return -1;
        }

        /// <summary>
        /// retrieve the icon - when it is not yet in the list - from the system
        /// </summary>
        /// <param name="deviceIcon"></param>
        /// <returns></returns>
        public int GetImageIndex(Icon deviceIcon)
        {
            // A null icon returns -1. Otherwise the image is stored under the icon's hash code as
            // invariant text, so a later call with the same hash code finds it by key.
            if (deviceIcon == null)
            {
                return -1;
            }

            // only integer keys are allowed
            int key = deviceIcon.GetHashCode();

            // optimize the search for the system icons
            int index = m_stdImageList.Images.IndexOfKey(key.ToString(CultureInfo.InvariantCulture));
            if (index >= 0)
            {
                return index;
            }

            // Count is read before Add, so it equals the new image's position.
            index = m_stdImageList.Images.Count;
            // we need to produce an icon image with the correct size of the image list. 
            // we can not simply use Add() because of protection of the icon in the image list.
            // The image list keeps its own copy, so the sized icon is released here.
            using (Icon sizedIcon = new Icon(deviceIcon, m_stdImageList.ImageSize))
            {
                m_stdImageList.Images.Add(key.ToString(CultureInfo.InvariantCulture), sizedIcon);
            }
            return index;
        }
    }
}
