// Stand-in: the payment provider behind the maker's payment router (Pix charges). Routes under
// /v1/PaymentRouter/pix/charges: create (an id and a Pix copy-and-paste EMV BR Code whose CRC16 is computed),
// read, cancel, and "pay" (the payer pays: approves the charge when the amount paid equals the charge; for tests).
// State is kept in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

/// <summary>
/// Serves Pix charges over HTTP from an in-memory dictionary. The create route takes an id from a
/// counter plus the UTC time and builds an EMV BR Code that ends in its CRC16. The read, cancel and
/// pay routes look a charge up by that id. Cancel and pay lock the charge while they change its
/// status, and pay approves a pending charge only when the amount paid is exactly equal. The
/// dataFolder argument is not used, so charges are lost when the process stops.
/// </summary>
public static class PaymentProvider
{
    private const string MerchantKey = "pix@erp.example";
    private const string MerchantName = "LOJA TESTE";
    private const string MerchantCity = "SAO PAULO";

    private class Charge
    {
        public string Id;
        public string Status;
        public decimal Amount;
        public string Description;
        public string ExternalReference;
        public string QrCode;
        public string DateCreated;
    }

    private static readonly ConcurrentDictionary<string, Charge> charges = new();
    private static long sequence;

    public static void Map(WebApplication app, string dataFolder)
    {
        var group = app.MapGroup("/v1/PaymentRouter/pix/charges");

        group.MapPost("", async (HttpRequest request) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
            decimal amount = body?["amount"]?.GetValue<decimal>() ?? 0m;
            if (amount <= 0)
                return Results.Json(new { message = "O valor da cobrança deve ser maior que zero." }, statusCode: 400);
            amount = Math.Round(amount, 2);

            string id = (Interlocked.Increment(ref sequence) + 1000).ToString() + DateTime.UtcNow.ToString("HHmmss");
            var charge = new Charge
            {
                Id = id,
                Status = "pending",
                Amount = amount,
                Description = (string)body["description"] ?? string.Empty,
                ExternalReference = (string)body["external_reference"] ?? string.Empty,
                DateCreated = DateTime.UtcNow.ToString("o"),
                QrCode = BrCode(amount, "RZ" + id)
            };
            charges[id] = charge;
            return Results.Json(ToJson(charge), statusCode: 201);
        });

        group.MapGet("/{id}", (string id) =>
            charges.TryGetValue(id, out var charge) ? Results.Json(ToJson(charge)) : NotFound(id));

        group.MapPost("/{id}/cancel", (string id) =>
        {
            if (!charges.TryGetValue(id, out var charge)) return NotFound(id);
            lock (charge)
            {
                if (charge.Status == "approved")
                    return Results.Json(new { message = "A cobrança já foi paga e não pode ser cancelada." }, statusCode: 409);
                charge.Status = "cancelled";
            }
            return Results.Json(ToJson(charge));
        });

        group.MapPost("/{id}/pay", async (string id, HttpRequest request) =>
        {
            if (!charges.TryGetValue(id, out var charge)) return NotFound(id);
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
            decimal paid = body?["amount"]?.GetValue<decimal>() ?? 0m;
            lock (charge)
            {
                if (charge.Status != "pending")
                    return Results.Json(new { message = "A cobrança não está pendente (" + charge.Status + ")." }, statusCode: 409);
                if (paid != charge.Amount)
                    return Results.Json(new { message = "Valor pago diferente do valor da cobrança." }, statusCode: 400);
                charge.Status = "approved";
            }
            return Results.Json(ToJson(charge));
        });
    }

    private static IResult NotFound(string id) => Results.Json(new { message = "Cobrança " + id + " não encontrada." }, statusCode: 404);

    private static object ToJson(Charge c) => new
    {
        id = c.Id,
        status = c.Status,
        amount = c.Amount,
        description = c.Description,
        external_reference = c.ExternalReference,
        qr_code = c.QrCode,
        date_created = c.DateCreated
    };

    /// <summary>EMV BR Code of a static-key Pix charge, ended by its CRC16-CCITT (poly 0x1021, init 0xFFFF).</summary>
    public static string BrCode(decimal amount, string txid)
    {
        string account = Field("00", "br.gov.bcb.pix") + Field("01", MerchantKey);
        string payload = Field("00", "01") + Field("26", account) + Field("52", "0000") + Field("53", "986")
            + Field("54", amount.ToString("0.00", CultureInfo.InvariantCulture)) + Field("58", "BR")
            + Field("59", MerchantName) + Field("60", MerchantCity) + Field("62", Field("05", txid)) + "6304";
        return payload + Crc16(payload).ToString("X4");
    }

    private static string Field(string id, string value) => id + value.Length.ToString("00") + value;

    private static ushort Crc16(string text)
    {
        ushort crc = 0xFFFF;
        foreach (byte b in Encoding.UTF8.GetBytes(text))
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }
}
