using System;
using System.IO;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void CreateSaveAsReopen()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var file = Path.Combine(dir, "p.sdf");
        var user = new UserInformation();
        var adapter = new DBAdapter2(Path.Combine(dir, "catalog.xml"));
        IDBAdapter2 a = adapter;
        var rec = a.CreateNewProjectRecord("P1", user);
        UserInformation lockedBy;
        Assert.True(rec.Lock(user, out lockedBy));
        rec.SaveEngineeringData(new byte[] { 1, 2, 3 });
        rec.SaveCustomAttributes("<a/>");
        var dtm = rec.DTMTable.Add(Guid.NewGuid().ToString());
        dtm.Lock(user, out lockedBy);
        dtm.SaveEngineeringData(new byte[20000]);
        dtm.InstanceData.Lock(user, out lockedBy);
        var inst = dtm.InstanceData.AddRecord("k1");
        inst.WriteData(new byte[] { 9, 9 });
        inst.Descriptor = "d";
        var node = rec.TopologyTable.Add(Guid.NewGuid().ToString());
        node.Lock(user, out lockedBy);
        node.SaveEngineeringData(new byte[] { 5 });
        adapter.SaveAs(file);
        rec.Dispose();
        adapter.Close();

        var b = new DBAdapter2(Path.Combine(dir, "catalog.xml"));
        Assert.True(b.Open(file, DataAccessModeEnum.Exclusive));
        Assert.Equal(new[] { "P1" }, b.ProjectNames);
        UserInformation[] comp;
        var r2 = ((IDBAdapter2)b).GetProjectRecord("P1", user, DataAccessModeEnum.ReadWrite, out comp);
        Assert.Equal(new byte[] { 1, 2, 3 }, r2.LoadEngineeringData());
        Assert.Equal("<a/>", r2.LoadCustomAttributes());
        Assert.Equal(1, r2.DTMTable.Count());
        Assert.Equal(20000, r2.DTMTable[0].LoadEngineeringData().Length);
        Assert.Equal(new byte[] { 9, 9 }, r2.DTMTable[0].InstanceData["k1"].ReadData());
        Assert.Equal(1, r2.TopologyTable.Count());
    }
}
