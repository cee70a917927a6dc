using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Cynolix.DbPartitioning.Gui;
using Cynolix.DbPartitioning.Gui.Data;

namespace Cynolix.DbPartitioning.Example
{
    /// <summary>
    /// Uses the data layer as the tool would: range boundaries kept in a table, read back, held in
    /// a BizObject and saved to a file.
    /// </summary>
    class Program
    {
        static void Main()
        {
            Db.ExecuteCommand("DROP TABLE IF EXISTS example_rank");
            Db.ExecuteCommand("CREATE TABLE example_rank (rank_type varchar(50), rank_value varchar(50))");
            foreach (string value in new[] { "2024-01-01", "2025-01-01", "2026-01-01" })
            {
                Db.ExecuteCommand("INSERT INTO example_rank VALUES (@type, @value)", "@type", "ByYear", "@value", value);
            }

            Console.WriteLine("boundaries: " + Db.ExecuteScalar("SELECT count(*) FROM example_rank"));
            DataTable ranks = Db.GetDataTable("SELECT rank_type, rank_value FROM example_rank ORDER BY rank_value", CommandType.Text);
            DataSet both = Db.GetDataSet("SELECT rank_type FROM example_rank LIMIT 1; SELECT rank_value FROM example_rank", CommandType.Text);
            Console.WriteLine("result sets: " + both.Tables.Count);

            BizObject saved = new BizObject { server = "localhost", database = "postgres", tables = ranks };
            saved.listRankType.Add(new RankType("ByYear"));
            foreach (DataRow row in ranks.Rows)
            {
                saved.listRank.Add(new Rank((string)row["rank_type"], (string)row["rank_value"]));
            }
            saved.listPartition.Add(new PartitionTable("orders", "order_date", "ByYear"));

            string file = Path.Combine(Path.GetTempPath(), "example.bizobject");
            using (FileStream stream = File.Create(file))
            {
                new BinaryFormatter().Serialize(stream, saved);
            }
            BizObject loaded;
            using (FileStream stream = File.OpenRead(file))
            {
                loaded = (BizObject)new BinaryFormatter().Deserialize(stream);
            }

            Console.WriteLine("loaded from " + file + ": server " + loaded.server + ", database " + loaded.database);
            foreach (Rank rank in loaded.listRank)
            {
                Console.WriteLine("  rank " + rank.RankType + " " + rank.RankValue);
            }
            foreach (PartitionTable table in loaded.listPartition)
            {
                Console.WriteLine("  table " + table.TableName + " by " + table.PartitionKey + " (" + table.RankType + ")");
            }
            Db.ExecuteCommand("DROP TABLE example_rank");
        }
    }
}
