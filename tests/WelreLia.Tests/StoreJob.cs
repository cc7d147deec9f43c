/*
 * Runs one IDataStore check sequence that every store kind must pass alike. It inserts five
 * prepared sales rows, four dated now and one dated forty days back. It then checks find, text
 * search, the "today" period filter, paging, count and sum aggregates, update and delete. The
 * caller must already have created the schema, including the bool "lunas" column.
 */
using WelreLia.AppData;
using WelreLia.AppModel;

namespace WelreLia.Tests;

/// <summary>The IDataStore job that every store must do alike, on the kasir template's sales table.</summary>
internal static class StoreJob
{
    /// <summary>The store already holds the schema of <paramref name="sales"/>, with a bool column "lunas" added to it.</summary>
    public static async Task RunAsync(IDataStore store, DataTableDef sales)
    {
        // Rows as the form makes them: NewRecord's dates come from DateTime.Now.
        async Task<long> SellAsync(string product, object qty, string price, DateTime when)
        {
            // NewRecord takes tanggal and the other defaults from the given time.
            var rec = RecordRules.NewRecord(sales, when);
            rec["produk"] = product;
            rec["qty"] = qty;
            rec["harga"] = price;
            rec["lunas"] = true;
            // Prepare must report no errors, and it computes total before the insert.
            Assert.Empty(RecordRules.Prepare(sales, rec));
            return await store.InsertAsync(sales, rec);
        }
        var kopi = await SellAsync("Kopi Susu", "2", "15.000", DateTime.Now);
        // Forty days back keeps this row out of the "today" period, and qty as an int also
        // normalises.
        await SellAsync("Teh Manis", 1, "5.000", DateTime.Now.AddDays(-40));
        for (var i = 0; i < 3; i++) await SellAsync("Roti " + i, 1, "8.000", DateTime.Now);

        var found = await store.FindAsync(sales, kopi);
        Assert.NotNull(found);
        Assert.Equal(kopi, found.Id);
        // tanggal comes back as a date only, with no time part.
        Assert.Equal(DateTime.Today, found["tanggal"]);
        Assert.Equal(2L, found["qty"]);
        Assert.Equal(15000m, found["harga"]);
        Assert.Equal(30000m, found["total"]);
        Assert.Equal("Tunai", found["bayar"]);
        Assert.Equal(true, found["lunas"]);

        // The search "kopi" matches "Kopi Susu" despite the case difference, and only that row.
        var (hits, hitTotal) = await store.QueryAsync(sales, new QueryOptions(Search: "kopi"));
        Assert.Equal(1, hitTotal);
        Assert.Equal("Kopi Susu", Assert.Single(hits)["produk"]);

        var (today, todayTotal) = await store.QueryAsync(sales, new QueryOptions(DateColumn: "tanggal", Period: "today"));
        // Today holds kopi plus the three roti rows, so 4.
        Assert.Equal(4, todayTotal);
        Assert.DoesNotContain(today, r => (string?)r["produk"] == "Teh Manis");

        // pageTotal counts all 5 rows regardless of paging; Skip 4 leaves one row, and since Teh
        // Manis has the oldest tanggal yet kopi comes last, the order follows insertion, not
        // tanggal.
        var (page, pageTotal) = await store.QueryAsync(sales, new QueryOptions(Take: 2, Skip: 4));
        Assert.Equal(5, pageTotal);
        Assert.Equal(kopi, Assert.Single(page).Id); // newest first, so the first row is last

        // Arguments are function, value column (empty for count), date column and period.
        Assert.Equal(4m, await store.AggregateAsync(sales, "count", "", "tanggal", "today"));
        Assert.Equal(5m, await store.AggregateAsync(sales, "count", "", "tanggal", "all"));
        // Today's totals: 30000 for kopi plus 3 × 8000 for the roti rows, 54000.
        Assert.Equal(30000m + 3 * 8000m, await store.AggregateAsync(sales, "sum", "total", "tanggal", "today"));

        // After Prepare the new qty gives total = 3 × 15000 = 45000.
        found["qty"] = "3";
        RecordRules.Prepare(sales, found);
        await store.UpdateAsync(sales, kopi, found);
        Assert.Equal(45000m, (await store.FindAsync(sales, kopi))!["total"]);

        await store.DeleteAsync(sales, kopi);
        Assert.Null(await store.FindAsync(sales, kopi));
        // Deleting a row that is already gone does not throw, but updating it does.
        await store.DeleteAsync(sales, kopi);
        await Assert.ThrowsAsync<DataStoreException>(() => store.UpdateAsync(sales, kopi, found));
    }
}
