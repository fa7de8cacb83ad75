// Stand-in for the company's back-office HTTP API (not the real service): the api/... routes.
// Every route works on the signed-in user's records; answers are computed from the data.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackOffice
{
    public partial class Server
    {
        Dictionary<string, Func<User, JObject, JToken>> Routes()
        {
            var r = new Dictionary<string, Func<User, JObject, JToken>>
            {
                // User (Authenticate is answered in Dispatch: [] for a wrong password)
                ["api/user/updatemobiletoken"] = (u, b) => { u.Token = Str(b, "token"); return true; },
                ["api/user/signout"] = (u, b) => { u.Token = null; return true; },

                // Leads
                ["api/lead/getbysalesperson"] = (u, b) => LeadList(u, b, false, Int(b, "status")),
                ["api/lead/getbysalespersonservices"] = (u, b) => LeadList(u, b, true, null),
                ["api/lead/getbyid"] = (u, b) =>
                {
                    var l = Data.Leads.FirstOrDefault(x => x.Id == Int(b, "id") && x.UserId == u.Id);
                    return Table(l == null ? new JObject[0] : new[] { LeadRow(l, true) });
                },
                ["api/lead/getagentactions"] = (u, b) => Table(Data.AgentActions.Select(a => new JObject { ["id"] = a.Id, ["name"] = a.Name })),
                ["api/lead/updatestatus"] = (u, b) =>
                {
                    var l = MyLead(u, Int(b, "id"));
                    if (l == null) return false;
                    int status = Int(b, "status"), action = Int(b, "action");
                    if (status != 2 && status != 3) throw new ApiError(400, "Unknown delivery status " + status);
                    if (action != 0 && Data.AgentActions.All(a => a.Id != action)) throw new ApiError(400, "Unknown postpone reason " + action);
                    l.DeliveryActionId = status;
                    l.AgentActionId = action;
                    l.UpdateDate = DateTime.Now;
                    return true;
                },
                ["api/lead/updatewon"] = (u, b) =>
                {
                    var l = MyLead(u, Int(b, "id"));
                    if (l == null || !l.Active) return false;
                    Close(l);
                    return true;
                },
                ["api/lead/getbysalespersoncount"] = (u, b) => Data.Leads.Count(l => l.UserId == u.Id && l.Active),

                // Messages (chatter)
                ["api/message/getbydoc"] = (u, b) =>
                {
                    string model = Str(b, "model") ?? "crm.lead";
                    int doc = Int(b, "docId");
                    if (!CanSee(u, model, doc)) return new JArray();
                    return Table(Data.Messages.Where(m => m.DocId == doc && string.Equals(m.Model, model, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(m => m.Date).ThenByDescending(m => m.Id)
                        .Select(m => new JObject
                        {
                            ["id"] = m.Id,
                            ["Date"] = Iso(m.Date),
                            ["Author"] = Txt(Data.Users.FirstOrDefault(x => x.Id == m.AuthorId)?.Name),
                            ["Subject"] = Txt(m.Subject),
                            ["Body"] = Txt(m.Body),
                        }));
                },
                ["api/message/create"] = (u, b) =>
                {
                    string model = Str(b, "model") ?? "crm.lead", body = Str(b, "body");
                    int doc = Int(b, "docId");
                    if (!CanSee(u, model, doc)) throw new ApiError(400, $"No document {doc} in {model}");
                    if (string.IsNullOrEmpty(body)) throw new ApiError(400, "The message is empty");
                    Data.Messages.Add(new Message
                    {
                        Id = Db.NextId(Data.Messages, m => m.Id), Model = model, DocId = doc, AuthorId = u.Id,
                        Subject = Str(b, "subject"), Body = body, Date = DateTime.Now,
                    });
                    return true;
                },

                // Quotations (sales and installation orders)
                ["api/quotation/getdraftbysalesperson"] = (u, b) => OrderList(u, o => o.Kind == "sale" && o.State == "draft", false),
                ["api/quotation/getsetupbysalesperson"] = (u, b) => OrderList(u, o => o.Kind == "setup" && o.State == "draft", false),
                ["api/quotation/getordersforsetup"] = (u, b) => OrderList(u, o => o.Kind == "sale" && o.State == "sale" && o.SetupState == 0, true),
                ["api/quotation/updatesetup"] = (u, b) =>
                {
                    var o = MyOrder(u, Int(b, "id"));
                    int setup = Int(b, "setup");
                    if (o == null || o.Kind != "sale" || o.State != "sale") return false;
                    if (setup < 0 || setup > 2) throw new ApiError(400, "Unknown installation decision " + setup);
                    o.SetupState = setup;
                    return true;
                },
                ["api/quotation/getbyiddtl"] = (u, b) =>
                {
                    var o = MyOrder(u, Int(b, "id"));
                    if (o == null) return new JArray();
                    var lines = new JArray(o.Lines.Select(l => new JObject
                    {
                        ["productId"] = l.ProductId,
                        ["productName"] = Txt(Data.NameOf(Data.Products, l.ProductId)),
                        ["lotId"] = l.LotId,
                        ["serial"] = Txt(l.Serial),
                    }));
                    return Table(new[] { new JObject
                    {
                        ["id"] = o.Id, ["name"] = o.Name, ["partnerId"] = o.PartnerId, ["warehouseId"] = o.WarehouseId,
                        ["amountUntax"] = o.Untaxed, ["amountTotal"] = R2(o.Untaxed * 1.05),
                        ["lines"] = lines.ToString(Formatting.None),
                    } });
                },

                // Invoices
                ["api/invoice/createinvoice"] = (u, b) =>
                {
                    var o = Draft(u, Int(b, "qId"), "sale");
                    var lead = OpenLead(u, Int(b, "leadId"), false);
                    var ids = Ids(b, "ProductIds");
                    if (ids.Length == 0) ids = o.Lines.Select(l => l.ProductId).ToArray();
                    var missing = ids.Where(p => o.Lines.All(l => l.ProductId != p)).ToList();
                    if (missing.Count > 0) throw new ApiError(400, $"Product {missing[0]} is not on order {o.Name}");
                    int lot = Int(b, "lotId");
                    if (lot != 0 && o.Lines.All(l => l.LotId != lot)) throw new ApiError(400, $"Lot {lot} is not on order {o.Name}");
                    int wh = Int(b, "warehouseId");
                    if (wh == 0) wh = o.WarehouseId;
                    if (Data.Warehouses.All(w => w.Id != wh)) throw new ApiError(400, "Unknown warehouse " + wh);
                    NewInvoice(u, o, Int(b, "partnerId"), Dbl(b, "discount"), Str(b, "origin"), null, lot);
                    Confirm(o);
                    Close(lead);
                    foreach (var p in ids.Distinct())
                        Data.StockOf(wh, p).Qty -= o.Lines.Where(l => l.ProductId == p).Sum(l => l.Qty);
                    return true;
                },
                ["api/invoice/createinvoicesetup"] = (u, b) =>
                {
                    var o = Draft(u, Int(b, "qId"), "setup");
                    var lead = OpenLead(u, Int(b, "leadId"), true);
                    NewInvoice(u, o, Int(b, "partnerId"), Dbl(b, "discount"), Str(b, "origin"), null, 0);
                    Confirm(o);
                    Close(lead);
                    return true;
                },
                ["api/invoice/createinvoicesetupaftersale"] = (u, b) =>
                {
                    var o = Draft(u, Int(b, "qId"), "setup");
                    var sold = MyOrder(u, Int(b, "orgSOId"));
                    if (sold == null || sold.Kind != "sale" || sold.State != "sale" || sold.SetupState != 0)
                        throw new ApiError(400, $"Sold order {Int(b, "orgSOId")} is not awaiting installation");
                    NewInvoice(u, o, Int(b, "partnerId"), Dbl(b, "discount"), null, sold.Name, 0);
                    Confirm(o);
                    sold.SetupState = 1;
                    return true;
                },
                ["api/invoice/getpaid"] = (u, b) => InvoiceList(Data.Invoices.Where(i => i.UserId == u.Id && i.Paid)),
                ["api/invoice/getnotpaid"] = (u, b) => InvoiceList(Data.Invoices.Where(i => i.UserId == u.Id && !i.Paid)),
                ["api/invoice/getbyorigin"] = (u, b) =>
                {
                    string origin = Str(b, "origin");
                    return InvoiceList(Data.Invoices.Where(i => i.UserId == u.Id && string.Equals(i.Origin, origin, StringComparison.OrdinalIgnoreCase)));
                },
                ["api/invoice/getsalesstatsbysalesperson"] = (u, b) =>
                {
                    var mine = Data.Invoices.Where(i => i.UserId == u.Id).ToList();
                    return Table(new[] { new JObject
                    {
                        ["newOppts"] = Data.Leads.Count(l => l.UserId == u.Id && l.Active && !l.Service && l.DeliveryActionId == 2),
                        ["cashBox"] = R2(mine.Where(i => !i.Paid).Sum(i => i.AmountTotal)),
                        ["PaidSales"] = R2(mine.Where(i => i.Paid).Sum(i => i.AmountTotal)),
                    } });
                },
                ["api/invoice/updatediscount"] = (u, b) =>
                {
                    var i = Data.Invoices.FirstOrDefault(x => x.Id == Int(b, "id") && x.UserId == u.Id && !x.Paid);
                    if (i == null) return false;
                    i.Discount = CheckDiscount(Dbl(b, "discount"), i.AmountUntax);
                    i.Recompute();
                    return true;
                },
                ["api/invoice/updatecustomer"] = (u, b) =>
                {
                    var i = Data.Invoices.FirstOrDefault(x => x.Id == Int(b, "id") && x.UserId == u.Id && !x.Paid);
                    int p = Int(b, "pId");
                    if (i == null || Data.Partners.All(x => x.Id != p)) return false;
                    i.PartnerId = p;
                    return true;
                },
                ["api/invoice/confirmsale"] = (u, b) =>
                {
                    var o = MyOrder(u, Int(b, "qId"));
                    if (o == null || o.State != "draft") return false;
                    var lead = OpenLead(u, Int(b, "leadId"), o.Kind == "setup");
                    int p = Int(b, "partnerId");
                    if (p > 0 && Data.Partners.Any(x => x.Id == p)) o.PartnerId = p;
                    Confirm(o);
                    Close(lead);
                    return true;
                },
                ["api/invoice/updateinvoicedata"] = (u, b) =>
                {
                    string origin = Str(b, "origin");
                    var list = Data.Invoices.Where(x => x.UserId == u.Id && !x.Paid && string.Equals(x.Origin, origin, StringComparison.OrdinalIgnoreCase)).ToList();
                    int p = Int(b, "partnerId");
                    double d = Dbl(b, "discount");
                    foreach (var i in list)
                    {
                        if (p > 0 && Data.Partners.Any(x => x.Id == p)) i.PartnerId = p;
                        i.Discount = CheckDiscount(d, i.AmountUntax);
                        i.Recompute();
                    }
                    return list.Count > 0;
                },

                // Stock, order lines, accounting
                ["api/stock/warehousereport"] = (u, b) => Table(Data.Stock.Where(s => s.WarehouseId == u.WarehouseId)
                    .Select(s => new { s, name = Data.NameOf(Data.Products, s.ProductId) ?? ("#" + s.ProductId) })
                    .OrderBy(x => x.name, StringComparer.OrdinalIgnoreCase)
                    .Select(x => new JObject { ["productId"] = x.s.ProductId, ["name"] = x.name, ["qty"] = x.s.Qty })),
                ["api/orderline/getbyorderid"] = (u, b) =>
                {
                    var o = MyOrder(u, Int(b, "orderId"));
                    if (o == null) return new JArray();
                    return Table(o.Lines.Select(l => new JObject
                    {
                        ["id"] = l.Id, ["orderId"] = o.Id, ["productId"] = l.ProductId,
                        ["productName"] = Txt(Data.NameOf(Data.Products, l.ProductId)),
                        ["qty"] = l.Qty, ["price"] = l.Price, ["lotId"] = l.LotId, ["serial"] = Txt(l.Serial),
                    }));
                },
                ["api/accountmove/createcostentry"] = (u, b) =>
                {
                    string origin = Str(b, "origin");
                    var i = Data.Invoices.FirstOrDefault(x => x.UserId == u.Id && string.Equals(x.Origin, origin, StringComparison.OrdinalIgnoreCase));
                    if (i == null) return false;
                    Data.CostEntries.Add(new CostEntry { Id = Db.NextId(Data.CostEntries, c => c.Id), InvoiceId = i.Id, Origin = i.Origin, Amount = i.AmountUntax, Date = DateTime.Now });
                    return true;
                },
            };
            return r;
        }

        // ---- helpers -------------------------------------------------------------------------------

        Lead MyLead(User u, int id) => Data.Leads.FirstOrDefault(l => l.Id == id && l.UserId == u.Id);
        Order MyOrder(User u, int id) => Data.Orders.FirstOrDefault(o => o.Id == id && o.UserId == u.Id);

        bool CanSee(User u, string model, int doc) =>
            !string.Equals(model, "crm.lead", StringComparison.OrdinalIgnoreCase) ? doc > 0 : MyLead(u, doc) != null;

        JArray LeadList(User u, JObject b, bool service, int? status)
        {
            string phone = Str(b, "phone");
            var day = Date(b, "date");
            return Table(Data.Leads
                .Where(l => l.UserId == u.Id && l.Active && l.Service == service && (status == null || l.DeliveryActionId == status))
                .Where(l => string.IsNullOrEmpty(phone) || (l.Phone ?? "").Contains(phone) || (l.Mobile ?? "").Contains(phone))
                .Where(l => day == null || l.UpdateDate.Date == day.Value)
                .OrderByDescending(l => l.UpdateDate).ThenByDescending(l => l.Id)
                .Select(l => LeadRow(l, false)));
        }

        JObject LeadRow(Lead l, bool detail)
        {
            var o = new JObject
            {
                ["id"] = l.Id, ["Customer"] = Txt(l.Customer), ["UpdateDate"] = Iso(l.UpdateDate),
                ["Phone"] = Txt(l.Phone), ["Mobile"] = Txt(l.Mobile), ["Country"] = Txt(l.Country), ["City"] = Txt(l.City),
                ["Street"] = Txt(l.Street), ["Street2"] = Txt(l.Street2), ["Product"] = Txt(Data.NameOf(Data.Products, l.ProductId)),
            };
            if (detail)
            {
                o["Description"] = Txt(l.Description);
                o["ProductId"] = l.ProductId;
                o["PayWay"] = Txt(l.PayWay);
                o["website"] = Txt(l.Website);
                o["ExpectedRevenue"] = l.ExpectedRevenue;
                o["deliveryActionId"] = l.DeliveryActionId;
                o["AgentActionId"] = l.AgentActionId;
                o["CustomerName"] = Txt(Data.NameOf(Data.Partners, l.PartnerId));
                o["CustomerId"] = l.PartnerId;
                o["Service"] = l.Service;
                o["Active"] = l.Active;
            }
            return o;
        }

        JArray OrderList(User u, Func<Order, bool> which, bool withProduct) => Table(Data.Orders
            .Where(o => o.UserId == u.Id && which(o))
            .OrderByDescending(o => o.Date).ThenByDescending(o => o.Id)
            .Select(o =>
            {
                // The order pickers merge this into a DataTable whose id column is text, and a
                // DataType mismatch makes DataTable.Merge throw; so id is text there.
                var row = new JObject { ["id"] = withProduct ? (JToken)o.Id : o.Id.ToString(), ["name"] = o.Name };
                if (withProduct)
                {
                    row["date"] = Iso(o.Date);
                    row["Product"] = Txt(Data.ItemsOf(o));
                    row["partnerId"] = o.PartnerId;
                    row["customerName"] = Txt(Data.NameOf(Data.Partners, o.PartnerId));
                }
                return row;
            }));

        JArray InvoiceList(IEnumerable<Invoice> list) => Table(list
            .OrderByDescending(i => i.Date).ThenByDescending(i => i.Id)
            .Select(i => new JObject
            {
                ["id"] = i.Id, ["date_invoice"] = Iso(i.Date), ["state"] = i.Paid ? "paid" : "open",
                ["customerName"] = Txt(Data.NameOf(Data.Partners, i.PartnerId)), ["origin"] = Txt(i.Origin),
                ["originOld"] = Txt(i.OriginOld), ["amount_untaxed"] = i.AmountUntax, ["discount"] = i.Discount,
                ["amount_total"] = i.AmountTotal, ["currency"] = "EGP", ["invoiceItems"] = Txt(i.Items), ["lotId"] = i.LotId,
            }));

        Order Draft(User u, int id, string kind)
        {
            var o = MyOrder(u, id);
            if (o == null || o.Kind != kind || o.State != "draft")
                throw new ApiError(400, $"Order {id} is not one of your draft {(kind == "sale" ? "sales" : "installation")} orders");
            return o;
        }

        /// <summary>The user's open lead of that kind; 0 means none was sent.</summary>
        Lead OpenLead(User u, int id, bool service)
        {
            if (id == 0) return null;
            var l = MyLead(u, id);
            if (l == null || !l.Active) throw new ApiError(400, $"Request {id} is not one of your open requests");
            if (l.Service != service) throw new ApiError(400, $"Request {id} is {(l.Service ? "an installation" : "a delivery")} request");
            return l;
        }

        void Close(Lead l)
        {
            if (l == null) return;
            l.Active = false;
            l.UpdateDate = DateTime.Now;
        }

        static void Confirm(Order o)
        {
            o.State = "sale";
            o.SetupState = 0;
        }

        static double CheckDiscount(double d, double untaxed)
        {
            if (d < 0 || d > untaxed) throw new ApiError(400, $"The discount must be between 0 and {untaxed}");
            return d;
        }

        void NewInvoice(User u, Order o, int partnerId, double discount, string origin, string originOld, int lot)
        {
            if (partnerId <= 0 || Data.Partners.All(p => p.Id != partnerId)) partnerId = o.PartnerId;
            var i = new Invoice
            {
                Id = Db.NextId(Data.Invoices, x => x.Id), UserId = u.Id, OrderId = o.Id, PartnerId = partnerId, LotId = lot,
                Origin = string.IsNullOrEmpty(origin) ? o.Name : origin, OriginOld = originOld, Items = Data.ItemsOf(o),
                Date = DateTime.Now, AmountUntax = o.Untaxed, Discount = CheckDiscount(discount, o.Untaxed), Paid = false,
            };
            i.Recompute();
            Data.Invoices.Add(i);
        }
    }
}
