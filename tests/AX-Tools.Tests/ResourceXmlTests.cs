/*
 * Checks the XML model classes in ResourceManager.XML and the helpers that read them. Parameter
 * XML is deserialised with XmlSerializer and looked up by its one-based position. A gain table is
 * built in memory with values that encode row and column, so the lookup's argument order can be
 * read from the result. A file is saved, loaded and deleted through FileOperation, including the
 * missing-file case.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ResourceManager;
using ResourceManager.XML;
using Xunit;

namespace AX_Tools.Tests
{
    public class ResourceXmlTests
    {
        [Fact]
        public void XmlParamInfo_DeserialisesAndLooksUpByPosition()
        {
            // Parameter 1 gives unit -1, and parameter 2 has no min_value_double at all.
            const string xml = "<parameters>"
                + "<parameter parameter_no=\"1\" name=\"A\" unit=\"-1\" value_type=\"TYPE_INT\" min_value_int=\"0\" max_value_int=\"9\" />"
                + "<parameter parameter_no=\"2\" name=\"B\" unit=\"ms\" value_type=\"TYPE_DOUBLE\" max_value_double=\"1.5\" />"
                + "</parameters>";
            var info = (XmlParamInfo)new XmlSerializer(typeof(XmlParamInfo)).Deserialize(new StringReader(xml));

            // A unit of -1 is read back as an empty string.
            Assert.Equal("", info.GetParamInfo(1).Unit);
            Assert.Equal(9, info.GetParamInfo(1).MaxValueInt);
            Assert.Equal("B", info.GetParamInfo(2).Name);
            Assert.Equal(1.5, info.GetParamInfo(2).MaxValueDouble);
            // Lookup is one-based: 0 and 3, one past the last parameter, both return null.
            Assert.Null(info.GetParamInfo(0));
            Assert.Null(info.GetParamInfo(3));
        }

        [Fact]
        public void AIGainTableInfo_ReadsRowG2ColumnG1()
        {
            // Builds 16 G2 rows, and sets each row's G1_0 to G1_15 properties by reflection to
            // offset + g2 * 100 + g1, so every cell's value shows its position.
            XmlG2Gain Table(int offset)
            {
                var table = new XmlG2Gain { G2Gains = new List<XmlG2Gains>() };
                for (int g2 = 0; g2 < 16; g2++)
                {
                    var row = new XmlG2Gains();
                    for (int g1 = 0; g1 < 16; g1++)
                    {
                        typeof(XmlG2Gains).GetProperty("G1_" + g1).SetValue(row, (offset + g2 * 100 + g1).ToString());
                    }
                    table.G2Gains.Add(row);
                }
                return table;
            }
            var info = new AIGainTableInfo(Table(0), Table(10000), Table(20000));

            Assert.Equal(305, info.GetPGain(5, 3));
            Assert.Equal(10305, info.GetIGain(5, 3));
            // G1 = 16 is past the last column, and the lookup returns 0 instead of throwing.
            Assert.Equal(0, info.GetPGain(16, 0));
            // IsValidG1 accepts 16 as the first argument but rejects -1.
            Assert.True(info.IsValidG1(16, 16));
            Assert.False(info.IsValidG1(-1, 16));
        }

        [Fact]
        public void FileOperation_SavesAndLoadsXml()
        {
            // A random file name keeps concurrent runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            var data = new XmlTypeFile { Drivers = new List<XmlTypeFile_Driver> { new XmlTypeFile_Driver { Type = "S type", ParamFile = "Param.xml", OfflineSelect = true } } };
            FileOperation.SaveFile(path, data);
            var loaded = FileOperation.LoadXmlFile<XmlTypeFile>(path);
            // The file is deleted before the checks, so the final load exercises the missing-file
            // path, which returns null.
            File.Delete(path);

            Assert.Equal("S type", loaded.Drivers[0].Type);
            Assert.True(loaded.Drivers[0].OfflineSelect);
            Assert.Null(FileOperation.LoadXmlFile<XmlTypeFile>(path));
        }
    }
}
