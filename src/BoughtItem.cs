/*
 * SQLite row for one in-app purchase, holding its receipt, product id, transaction id, flags, and
 * purchase and end times.
 */
using UnityEngine;
using System;

using SQLite4Unity3d;

[Table("BoughtItems")]
public class BoughtItem
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }

    [MaxLength(4096)]
    public string receipt { get; set; }

    [MaxLength(256)]
    public string inapp_id { get; set; }

    public bool cansled { get; set; }
    public bool testPeriod { get; set; }

    public System.DateTime endTime { get; set; }
    public System.DateTime boughtTime { get; set; }
    [MaxLength(256)]
    public string transactionId { get; set; }

    /// <summary>
    /// Seconds from now (UTC) until endTime, negative once it has passed; endTime is treated as
    /// UTC, since DateTime subtraction ignores Kind.
    /// </summary>
    public double getLeftSeconds()
    {
        System.DateTime now = System.DateTime.UtcNow;
        TimeSpan span = endTime - now;
        return span.TotalSeconds;
    }
}
