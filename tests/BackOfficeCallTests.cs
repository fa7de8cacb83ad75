/*
 * Calls the app's back-office client classes and its SOAP service directly, without driving any
 * screen, and checks their answers against the seeded back office, read under its lock through
 * Locked. Facts chain inside each test, so the later assertions in a method depend on the changes
 * that its earlier calls made.
 */
using System.Linq;
using System.Threading.Tasks;
using AndroidGesture.Classes;
using Xunit;

namespace AndroidGesture.Tests
{
    /// <summary>The back-office calls that no screen makes, and the helpers beside them.</summary>
    public class BackOfficeCallTests : AppTest
    {
        /// <summary>
        /// The seeded user's credentials, used for every call here; the SOAP test also pairs the
        /// same user with a wrong password.
        /// </summary>
        const string User = "sales1", Password = "1111";

        [Fact]
        public async Task InvoiceCallsReadAndChangeInvoices()
        {
            // The seeded total is 9870; after a discount of 100 it falls to 9765, which is 9870 −
            // 100 × 1.05, so the discount is taken off before a 5% tax is added.
            Assert.Equal(9870m, (await InvoiceClient.GetByOriginAsync(User, Password, "SO206")).Rows[0]["amount_total"].ToDecimal());
            Assert.True(InvoiceClient.UpdateDiscount(User, Password, 304, 100));
            Assert.True(InvoiceClient.UpdateCustomer(User, Password, 304, 2));
            var row = (await InvoiceClient.GetByOriginAsync(User, Password, "SO206")).Rows[0];
            Assert.Equal((9765m, "Karim Nabil"), (row["amount_total"].ToDecimal(), row["customerName"].ToString()));

            // This call brings the total back to 9870, its value before the discount.
            Assert.True(InvoiceClient.UpdateInvoiceData(User, Password, "SO206", 5, 0));
            Assert.Equal(9870m, (await InvoiceClient.GetByOriginAsync(User, Password, "SO206")).Rows[0]["amount_total"].ToDecimal());
            Assert.True(InvoiceClient.ConfirmSale(User, Password, 201, 101, 1));
            Assert.Equal("sale", Locked(db => db.Orders.Single(o => o.Id == 201).State));
            Assert.Equal(2, InvoiceClient.GetSalesStatsBySalesPerson(User, Password).Rows[0]["newOppts"].ToInt());

            // A cost entry is made for a known origin; for an origin with no order the call
            // returns false rather than throwing.
            Assert.True(AccountMoveClient.CreateCostEntry(User, Password, "SO206"));
            Assert.False(AccountMoveClient.CreateCostEntry(User, Password, "SO999"));
        }

        [Fact]
        public async Task LeadAndOrderLineCallsWithoutAScreen()
        {
            Assert.Equal(7, LeadClient.GetBySalesPersonCount(User, Password));
            Assert.Equal(4, LeadClient.GetAgentActions(User, Password).Rows.Count);
            // The trailing 3 narrows the seven leads of the count down to two rows.
            Assert.Equal(2, (await LeadClient.GetBySalesPersonAsync(User, Password, null, null, 3)).Rows.Count);
            Assert.True(LeadClient.UpdateWon(User, Password, 101));
            // Marking lead 101 won drops it from the count, from 7 to 6.
            Assert.Equal(6, await LeadClient.GetBySalesPersonCountAsync(User, Password));
            Assert.Equal(2, OrderLineClient.GetByOrderId(User, Password, 207).Rows.Count);
        }

        [Fact]
        public void UsersProcSoapCallAnswersFromTheUsers()
        {
            var service = new WebService.WebService { Url = BaseUri + "WebService.asmx" };
            // "1" answers a matching user and password; a wrong password, or the two flags
            // swapped, both answer "0".
            Assert.Equal("1", service.UsersProc(0, User, Password, true, false, ""));
            Assert.Equal("0", service.UsersProc(0, User, "wrong", true, false, ""));
            Assert.Equal("0", service.UsersProc(0, User, Password, false, true, ""));
        }

        [Fact]
        public void EncryptionRoundTrip()
        {
            // The encrypted text differs from the Arabic input and decrypts back to it when the
            // same flag is passed.
            string secret = Encryption.Encrypt("كلمة السر 1111", true);
            Assert.NotEqual("كلمة السر 1111", secret);
            Assert.Equal("كلمة السر 1111", Encryption.Decrypt(secret, true));
        }
    }
}
