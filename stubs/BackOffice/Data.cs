// Stand-in for the company's back-office data (not the real service): the records the stand-in
// API works on, loaded from a seed JSON file and kept in memory only (never written back).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BackOffice
{
    public class User
    {
        public int Id, WarehouseId;
        public string Login, Password, Name, Role; // Role: "sales" or "manager"
        public string Token;                        // push token, set by UpdateMobileToken
    }

    public class Named { public int Id; public string Name; }

    public class Lead
    {
        public int Id, UserId, PartnerId, ProductId, AgentActionId;
        public int DeliveryActionId = 2;             // 2 new, 3 postponed
        public bool Service;                         // installation (service) request
        public bool Active = true;                   // false once won / invoiced
        public int DaysAgo, Hour = 10;               // seed only: UpdateDate relative to the load day
        public string Customer, Phone, Mobile, Country, City, Street, Street2, Description, PayWay, Website;
        public double ExpectedRevenue;
        public DateTime UpdateDate;
    }

    public class Line
    {
        public int Id, ProductId, LotId, Qty = 1;
        public string Serial;
        public double Price;
    }

    public class Order
    {
        public int Id, UserId, PartnerId, WarehouseId;
        public string Name;
        public string Kind = "sale";                 // "sale" or "setup" (installation order)
        public string State = "draft";               // "draft" or "sale" (confirmed)
        public int SetupState;                       // sold orders: 0 awaiting decision, 1 installed, 2 without installation
        public int DaysAgo;
        public DateTime Date;
        public List<Line> Lines = new List<Line>();
        public double Untaxed => Math.Round(Lines.Sum(l => l.Price * l.Qty), 2);
    }

    public class Invoice
    {
        public int Id, UserId, OrderId, PartnerId, LotId;
        public string Origin, OriginOld, Items;
        public int DaysAgo;
        public DateTime Date;
        public double AmountUntax, Discount, AmountTotal;
        public bool Paid;                            // remitted to the company
        public void Recompute() => AmountTotal = Math.Round((AmountUntax - Discount) * 1.05, 2, MidpointRounding.AwayFromZero);
    }

    public class Message
    {
        public int Id, DocId, AuthorId, DaysAgo, Hour = 9;
        public string Model = "crm.lead", Subject, Body;
        public DateTime Date;
    }

    public class Stock { public int WarehouseId, ProductId, Qty; }

    public class CostEntry { public int Id, InvoiceId; public string Origin; public double Amount; public DateTime Date; }

    /// <summary>All back-office records. Guard access with <see cref="Server.Sync"/> while the server runs.</summary>
    public class Db
    {
        public List<User> Users = new List<User>();
        public List<Named> Warehouses = new List<Named>(), Products = new List<Named>(),
            Partners = new List<Named>(), AgentActions = new List<Named>();
        public List<Lead> Leads = new List<Lead>();
        public List<Order> Orders = new List<Order>();
        public List<Invoice> Invoices = new List<Invoice>();
        public List<Message> Messages = new List<Message>();
        public List<Stock> Stock = new List<Stock>();
        public List<CostEntry> CostEntries = new List<CostEntry>();

        /// <summary>Reads the seed file and resolves its relative dates ("daysAgo") against <paramref name="today"/>.</summary>
        public static Db Load(string file, DateTime today)
        {
            var db = JsonConvert.DeserializeObject<Db>(File.ReadAllText(file)) ?? new Db();
            today = today.Date;
            foreach (var l in db.Leads)
            {
                l.UpdateDate = today.AddDays(-l.DaysAgo).AddHours(l.Hour);
                if (string.IsNullOrEmpty(l.Customer)) l.Customer = db.NameOf(db.Partners, l.PartnerId);
            }
            foreach (var o in db.Orders)
            {
                o.Date = today.AddDays(-o.DaysAgo).AddHours(11);
                for (int n = 0; n < o.Lines.Count; n++) if (o.Lines[n].Id == 0) o.Lines[n].Id = o.Id * 10 + n + 1;
            }
            foreach (var i in db.Invoices)
            {
                i.Date = today.AddDays(-i.DaysAgo).AddHours(12);
                var o = db.Orders.FirstOrDefault(x => x.Id == i.OrderId);
                if (o != null)
                {
                    if (i.AmountUntax == 0) i.AmountUntax = o.Untaxed;
                    if (string.IsNullOrEmpty(i.Origin)) i.Origin = o.Name;
                    if (string.IsNullOrEmpty(i.Items)) i.Items = db.ItemsOf(o);
                    if (i.PartnerId == 0) i.PartnerId = o.PartnerId;
                }
                i.Recompute();
            }
            foreach (var m in db.Messages) m.Date = today.AddDays(-m.DaysAgo).AddHours(m.Hour);
            return db;
        }

        public string NameOf(List<Named> list, int id) => list.FirstOrDefault(x => x.Id == id)?.Name;
        public string ItemsOf(Order o) => string.Join(" + ", o.Lines.Select(l => NameOf(Products, l.ProductId)));

        public Stock StockOf(int warehouseId, int productId)
        {
            var s = Stock.FirstOrDefault(x => x.WarehouseId == warehouseId && x.ProductId == productId);
            if (s == null) Stock.Add(s = new Stock { WarehouseId = warehouseId, ProductId = productId });
            return s;
        }

        public static int NextId<T>(IEnumerable<T> items, Func<T, int> id) => items.Select(id).DefaultIfEmpty(0).Max() + 1;
    }
}
