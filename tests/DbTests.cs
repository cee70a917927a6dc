using System;
using System.Data;
using Cynolix.DbPartitioning.Gui;
using Cynolix.DbPartitioning.Stubs;
using Xunit;

// Db keeps static state (the shared connection string, the message buffer).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cynolix.DbPartitioning.Tests
{
    public class DbTests
    {
        static readonly string shared = Db.connectionString;

        static void CreateRanks()
        {
            Db.ExecuteCommand("DROP TABLE IF EXISTS test_rank");
            Db.ExecuteCommand("CREATE TABLE test_rank (id int, rank_value varchar(20))");
            Db.ExecuteCommand("INSERT INTO test_rank VALUES (1, 'a'), (2, 'b'), (3, NULL)");
        }

        [Fact]
        public void ExecuteCommandReturnsRowsAffected()
        {
            CreateRanks();
            Assert.Equal(1, Db.ExecuteCommand("DELETE FROM test_rank WHERE id = @id", "@id", 1));
            Assert.Equal(2, Db.ExecuteCommand("UPDATE test_rank SET rank_value = @v", CommandType.Text, shared, "@v", "z"));
        }

        [Fact]
        public void ExecuteScalarReturnsFirstValueNullOrDBNull()
        {
            CreateRanks();
            Assert.Equal("b", Db.ExecuteScalar("SELECT rank_value FROM test_rank WHERE id >= @id ORDER BY id", "@id", 2));
            Assert.Equal(DBNull.Value, Db.ExecuteScalar("SELECT rank_value FROM test_rank WHERE id = 3", CommandType.Text, shared));
            Assert.Null(Db.ExecuteScalar("SELECT rank_value FROM test_rank WHERE id = 9"));
        }

        [Fact]
        public void GetDataTableReadsRows()
        {
            CreateRanks();
            DataTable dt = Db.GetDataTable("SELECT * FROM test_rank WHERE id < @id ORDER BY id", CommandType.Text, new object[] { "@id", 3 });
            Assert.Equal(new object[] { 2, "b" }, dt.Rows[1].ItemArray);
            Assert.Equal(3, Db.GetDataTable("SELECT * FROM test_rank", CommandType.Text, shared).Rows.Count);
        }

        [Fact]
        public void GetDataSetMakesOneTablePerResultSet()
        {
            CreateRanks();
            DataSet ds = Db.GetDataSet("SELECT id FROM test_rank; SELECT rank_value FROM test_rank WHERE id = @id", CommandType.Text, new object[] { "@id", 1 });
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(3, ds.Tables[0].Rows.Count);
            Assert.Equal("a", ds.Tables[1].Rows[0][0]);
            Assert.Equal(2, Db.GetDataSet("SELECT 1; SELECT 2", CommandType.Text, shared).Tables.Count);
        }

        [Fact]
        public void SharedConnectionCanBeChangedAtRunTime()
        {
            Db.connectionString = shared.Replace("Password=", "Password=wrong");
            try
            {
                Assert.ThrowsAny<Exception>(() => Db.ExecuteScalar("SELECT 1"));
                Assert.Equal(1, Db.ExecuteScalar("SELECT 1", CommandType.Text, shared));
            }
            finally
            {
                Db.connectionString = shared;
            }
            Assert.Equal(1, Db.ExecuteScalar("SELECT 1"));
        }

        [Fact]
        public void ParametersArePairsAndNullIsSentAsSqlNull()
        {
            Assert.Equal(true, Db.ExecuteScalar("SELECT @v::text IS NULL", "@v", null));
            Assert.Throws<IndexOutOfRangeException>(() => Db.ExecuteScalar("SELECT @v", "@v", 1, "@w"));
        }

        [Fact]
        public void ExcuteNonQueryInforReturnsThatCallsPrintMessagesInOrder()
        {
            SqlServerStandIn server = new SqlServerStandIn(0);
            server.Start();
            Db.connectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=stand-in";
            try
            {
                string first = string.Join("\n", Db.ExcuteNonQueryInfor("PRINT 'first'; PRINT 'it''s second'"));
                Assert.InRange(first.IndexOf("first"), 0, first.IndexOf("it's second"));
                string second = string.Join("\n", Db.ExcuteNonQueryInfor("PRINT 'third'"));
                Assert.Contains("third", second);
                Assert.DoesNotContain("first", second);
            }
            finally
            {
                Db.connectionString = shared;
                server.Stop();
            }
        }
    }
}
