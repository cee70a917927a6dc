using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Cynolix.DbPartitioning.Gui.Data;
using Xunit;

namespace Cynolix.DbPartitioning.Tests
{
    public class BizObjectTests
    {
        [Fact]
        public void BinaryFormatterRoundTripKeepsSavedState()
        {
            BizObject saved = new BizObject { server = "srv", username = "sa", password = "pw", database = "db", tables = new DataTable() };
            saved.tables.Columns.Add("name");
            saved.tables.Rows.Add("orders");
            saved.listRankType.Add(new RankType("ByYear"));
            saved.listRank.Add(new Rank("ByYear", "2025-01-01"));
            saved.listPartition.Add(new PartitionTable("orders", "order_date", "ByYear"));

            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, saved);
            stream.Position = 0;
            BizObject loaded = (BizObject)new BinaryFormatter().Deserialize(stream);

            Assert.Equal(new[] { "srv", "sa", "pw", "db" }, new[] { loaded.server, loaded.username, loaded.password, loaded.database });
            Assert.Equal("orders", loaded.tables.Rows[0]["name"]);
            Assert.Equal("ByYear", loaded.listRankType[0].Name);
            Assert.Equal("2025-01-01", loaded.listRank[0].RankValue);
            Assert.Equal("order_date", loaded.listPartition[0].PartitionKey);
        }

        [Fact]
        public void SettingAPropertyRaisesPropertyChangedWithItsName()
        {
            List<string> names = new List<string>();
            PartitionTable table = new PartitionTable("t", "k", "r");
            Rank rank = new Rank("r", "v");
            RankType type = new RankType("r");
            table.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            rank.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            type.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            table.TableName = table.PartitionKey = table.RankType = "x";
            rank.RankType = rank.RankValue = "x";
            type.Name = "x";

            Assert.Equal(new[] { "RankType", "PartitionKey", "TableName", "RankValue", "RankType", "Name" }, names);
        }
    }
}
