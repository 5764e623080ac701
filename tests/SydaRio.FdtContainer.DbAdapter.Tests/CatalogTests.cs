/*
 * Exercises the catalogue record an adapter hands out. It covers the catalogue's text, read whole
 * or through streams, its icons grouped by device type, and its bitmaps looked up by image id. The
 * tests mostly write through one record and read back through another obtained from a new adapter,
 * so a passing read shows the data outlived the writing object. The icon and bitmap stores live in
 * Icons and Bitmaps folders beside ws.CatalogPath, and damaged content there surfaces as
 * DBAdapterRecordReadException. Text and icon writes are accepted only on a record passed through
 * Workspace.Locked, while the bitmap tests save without that step.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Exceptions;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using Xunit;

/// <summary>Jobs 46, 47 and 48: the DTM catalogue text, icons and bitmaps kept beside the catalogue path.</summary>
public class CatalogTests
{
    /// <summary>
    /// Every call goes through ws.NewAdapter, and the cast to IDtmCatalogRecord3 exposes the
    /// stream, icon and bitmap members the tests need.
    /// </summary>
    private static IDtmCatalogRecord3 Catalog(Workspace ws)
    {
        return (IDtmCatalogRecord3)((IDBAdapter2)ws.NewAdapter()).GetDtmCatalogRecord();
    }

    [Fact]
    public void CatalogueTextIsSavedAndReadBack()
    {
        using (var ws = new Workspace())
        {
            IDBAdapter2 adapter = ws.NewAdapter();
            var catalog = adapter.GetDtmCatalogRecord();
            // Repeated calls on one adapter return the same record object. An empty catalogue
            // loads as an empty string and has no read stream (null).
            Assert.Same(catalog, adapter.GetDtmCatalogRecord());
            Assert.Equal(string.Empty, catalog.Load());
            Assert.Null(((IDtmCatalogRecord3)catalog).OpenReadStream());

            // Save succeeds only because the record was first locked for ws.User; the next test
            // shows the same call refused without a lock.
            Workspace.Locked(catalog, ws.User).Save("<Catalog/>");
            Assert.Equal("<Catalog/>", Catalog(ws).Load());

            // The using block disposes the writer before the read below, so the written text has
            // been flushed by the time another record opens its read stream.
            using (var writer = new StreamWriter(((IDtmCatalogRecord3)catalog).OpenWriteStream()))
                writer.Write("<Catalog version='2'/>");
            using (var reader = new StreamReader(Catalog(ws).OpenReadStream()))
                Assert.Equal("<Catalog version='2'/>", reader.ReadToEnd());
        }
    }

    [Fact]
    public void CatalogueTextIsWrittenOnlyUnderALock()
    {
        using (var ws = new Workspace())
        {
            var catalog = Catalog(ws);
            // The record here is unlocked, yet SaveIcons(null) throws ArgumentNullException rather
            // than the lock error, so the null check runs before the lock check. An empty icon
            // list does reach the lock check.
            Assert.Throws<DataRecordNotLockedException>(() => catalog.Save("<Catalog/>"));
            Assert.Throws<DataRecordNotLockedException>(() => catalog.OpenWriteStream());
            Assert.Throws<DataRecordNotLockedException>(() => catalog.SaveIcons(new ReadOnlyCollection<DTMCatalogIcon>(new DTMCatalogIcon[0])));
            Assert.Throws<ArgumentNullException>(() => catalog.SaveIcons(null));
        }
    }

    [Fact]
    public void IconsAreKeptPerDeviceTypeAndCleared()
    {
        using (var ws = new Workspace())
        {
            var device = Guid.NewGuid();
            var gateway = Guid.NewGuid();
            var catalog = Workspace.Locked(Catalog(ws), ws.User);
            // There are two icons for one device type and one for another. LoadIcons returns a
            // flat list tagged with TypeInfoId, and the ids are sorted before comparing because
            // their load order is not asserted.
            catalog.SaveIcons(new ReadOnlyCollection<DTMCatalogIcon>(new[]
            {
                new DTMCatalogIcon(device, "offline", SystemIcons.Application),
                new DTMCatalogIcon(device, "online", SystemIcons.Information),
                new DTMCatalogIcon(gateway, "offline", SystemIcons.Warning),
            }));

            var icons = Catalog(ws).LoadIcons();
            Assert.Equal(new[] { "offline", "online" }, icons.Where(i => i.TypeInfoId == device).Select(i => i.Id).OrderBy(s => s));
            Assert.Equal("offline", icons.Single(i => i.TypeInfoId == gateway).Id);
            Assert.All(icons, i => Assert.True(i.Icon.Width > 0));

            // Clearing through the still-locked record removes every stored icon, so a fresh
            // record then loads none.
            catalog.ClearAllIcons();
            Assert.Empty(Catalog(ws).LoadIcons());
        }
    }

    [Fact]
    public void BrokenIconFoldersAreReportedAsReadErrors()
    {
        using (var ws = new Workspace())
        {
            // Each subfolder of Icons must be named by a Guid; a folder with any other name fails
            // the whole load as a read error instead of being skipped.
            var icons = Path.Combine(Path.GetDirectoryName(ws.CatalogPath), "Icons");
            Directory.CreateDirectory(Path.Combine(icons, "not-a-guid"));
            Assert.Throws<DBAdapterRecordReadException>(() => Catalog(ws).LoadIcons());

            Directory.Delete(Path.Combine(icons, "not-a-guid"));
            var device = Path.Combine(icons, Guid.NewGuid().ToString("D"));
            Directory.CreateDirectory(device);
            // A Guid-named folder whose IconId.map cannot be parsed also fails the whole load.
            File.WriteAllText(Path.Combine(device, "IconId.map"), "garbage");
            Assert.Throws<DBAdapterRecordReadException>(() => Catalog(ws).LoadIcons());
        }
    }

    [Fact]
    public void BitmapsAreFoundByTheirImageId()
    {
        using (var ws = new Workspace())
        {
            var catalog = Catalog(ws);
            // The two bitmaps differ in size, and one has a marked pixel, so the load checks that
            // the right image came back.
            using (var red = new Bitmap(8, 4))
            using (var blue = new Bitmap(3, 5))
            {
                red.SetPixel(0, 0, Color.Red);
                catalog.SaveBitmaps(new ReadOnlyCollection<DtmCatalogBitmap>(new[]
                {
                    new DtmCatalogBitmap(new FdtImageId("red"), red),
                    new DtmCatalogBitmap(new FdtImageId("blue"), blue),
                }));
            }

            // LoadBitmapInfo returns the ids in the order they were saved, red then blue, because
            // the array comparison is order-sensitive.
            var fresh = Catalog(ws);
            Assert.Equal(new[] { new FdtImageId("red"), new FdtImageId("blue") }, fresh.LoadBitmapInfo());
            using (var loaded = Catalog(ws).LoadBitmap(new FdtImageId("red")))
            {
                Assert.Equal(new Size(8, 4), loaded.Size);
                Assert.Equal(Color.Red.ToArgb(), loaded.GetPixel(0, 0).ToArgb());
            }
            // An id that was never saved throws InvalidOperationException rather than returning
            // null.
            Assert.Throws<InvalidOperationException>(() => Catalog(ws).LoadBitmap(new FdtImageId("green")));

            // Clearing through the first record also empties what fresh records read.
            catalog.ClearAllBitmaps();
            Assert.Empty(Catalog(ws).LoadBitmapInfo());
        }
    }

    [Fact]
    public void ABitmapIndexOfAnotherAdapterVersionIsRead()
    {
        using (var ws = new Workspace())
        {
            using (var red = new Bitmap(2, 2))
                Catalog(ws).SaveBitmaps(new ReadOnlyCollection<DtmCatalogBitmap>(new[] { new DtmCatalogBitmap(new FdtImageId("red"), red) }));
            // The index records the assembly name and version of the types it holds. The test
            // raises the major version and expects LoadBitmapInfo to still read the entry.
            var index = Path.Combine(Path.GetDirectoryName(ws.CatalogPath), "Bitmaps", "BitmapInfo.dat");
            var latin1 = System.Text.Encoding.GetEncoding(28591);
            var name = typeof(SydaRio.FdtContainer.DbAdapter.DtmBitmapItem).Assembly.GetName();
            var other = name.Name + ", Version=" + new Version(name.Version.Major + 1, 0, 0, 0);
            // Decoding and re-encoding with the same one-byte-per-character encoding lets a string
            // Replace edit the binary file. Only the matching assembly-name text changes.
            File.WriteAllBytes(index, latin1.GetBytes(latin1.GetString(File.ReadAllBytes(index)).Replace(name.Name + ", Version=" + name.Version, other)));
            Assert.Equal(new[] { new FdtImageId("red") }, Catalog(ws).LoadBitmapInfo());
        }
    }

    [Fact]
    public void ABrokenBitmapIndexIsAReadError()
    {
        using (var ws = new Workspace())
        {
            var bitmaps = Path.Combine(Path.GetDirectoryName(ws.CatalogPath), "Bitmaps");
            Directory.CreateDirectory(bitmaps);
            // An index that cannot be parsed is reported as DBAdapterRecordReadException.
            File.WriteAllText(Path.Combine(bitmaps, "BitmapInfo.dat"), "garbage");
            Assert.Throws<DBAdapterRecordReadException>(() => Catalog(ws).LoadBitmapInfo());
        }
    }
}
