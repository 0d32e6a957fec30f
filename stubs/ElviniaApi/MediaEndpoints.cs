// Stand-in for the app's own backend API server, which can't be had: the pages and files the app
// builds URLs for itself (info pages, price lists, media files, seat icons, reward images),
// drawn in code: PNG pictures, SVG seat icons and one-page PDF documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ElviniaApi
{
    public static class MediaEndpoints
    {
        private static readonly string[] SeatIconColors = { "free:#9AA5B1", "occupied:#3C4650", "chosen:#2E9E4F", "wheelchair:#2F6FD0", "vip:#D4A017" };

        public static void Map(WebApplication app)
        {
            app.On("GET", "/api/v1/media/files", c => File(c, c.Query("path")));
            app.On("GET", "/media/{**path}", c => File(c, c.Route("path")));
            app.On("GET", "/information/{page}", c =>
            {
                var text = c.S.Seed.InfoPages.GetValueOrDefault(c.Route("page")) ?? throw Call.NotFound("Page");
                return Html(c.Route("page"), text);
            });
            app.On("GET", "/api/v1/cinemas/{id}/price-list", c =>
            {
                var cinema = c.CinemaById(c.Route("id"));
                var rows = from type in c.S.Seed.TicketTypes
                           from area in c.S.Seed.AreaCategories
                           let price = type.PriceInCents + area.SurchargeInCents
                           select "<tr><td>" + WebUtility.HtmlEncode(type.Description + ", " + area.DisplayName) + "</td><td>" + Money(price) + "</td><td>"
                               + Money(price * (100 - c.S.Seed.BonusDiscountPercent) / 100) + "</td></tr>";
                return Html("Prices: " + cinema.Name, null, "<table><tr><th>Ticket</th><th>Price</th><th>With bonus card</th></tr>" + string.Concat(rows) + "</table>");
            });
            app.On("GET", "/trailer/{corporateId}/{key}", c =>
            {
                var movie = c.MovieById(c.Route("corporateId"));
                return movie.TrailerKey == c.Route("key") ? Html(movie.Title, "Trailer of " + movie.Title + ".") : throw Call.NotFound("Trailer");
            });
        }

        public static IResult Html(string title, string text, string extra = null) => Results.Text(
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>"
            + WebUtility.HtmlEncode(title) + "</h1>" + (text == null ? string.Empty : "<p>" + WebUtility.HtmlEncode(text) + "</p>") + extra + "</body></html>",
            "text/html; charset=utf-8");

        private static string Money(int cents) => (cents / 100.0).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

        private static IResult File(Call c, string path)
        {
            path = (path ?? string.Empty).Replace('\\', '/').TrimStart('/');
            if (path.Length == 0 || path.Contains(".."))
            {
                throw Call.NotFound("File");
            }
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png":
                    var poster = path.StartsWith("posters/") || path.StartsWith("events/") && path.Contains("poster");
                    return Results.Bytes(Png(poster ? 60 : 96, poster ? 90 : 64, path), "image/png");
                case ".svg":
                    var color = SeatIconColors.FirstOrDefault(e => path == "seat-icons/" + e.Split(':')[0] + ".svg")?.Split(':')[1] ?? throw Call.NotFound("Icon");
                    return Results.Text("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><rect x=\"3\" y=\"2\" width=\"18\" height=\"14\" rx=\"3\" fill=\""
                        + color + "\"/><rect x=\"2\" y=\"17\" width=\"20\" height=\"5\" rx=\"2\" fill=\"" + color + "\"/></svg>", "image/svg+xml");
                case ".pdf":
                    var document = c.S.Seed.Documents.FirstOrDefault(d => d?["doc"]?.ToString() == path) ?? throw Call.NotFound("Document");
                    return Results.Bytes(Pdf(document["label"]?.ToString() ?? path), "application/pdf");
                default:
                    throw Call.NotFound("File");
            }
        }

        /// <summary>A one-colour picture whose colour comes from its path, so each image looks different.</summary>
        private static byte[] Png(int width, int height, string seed)
        {
            var hash = seed.Aggregate(17u, (h, ch) => h * 31 + ch);
            var rgb = new[] { (byte)(60 + hash % 160), (byte)(60 + (hash >> 8) % 160), (byte)(60 + (hash >> 16) % 160) };
            var raw = new byte[height * (width * 3 + 1)];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var shade = y * 60 / height;
                    for (var k = 0; k < 3; k++)
                    {
                        raw[y * (width * 3 + 1) + 1 + x * 3 + k] = (byte)Math.Max(0, rgb[k] - shade);
                    }
                }
            }
            using var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                z.Write(raw);
            }
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            using var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream stream, string type, byte[] data)
        {
            var buffer = new byte[data.Length + 12];
            WriteInt(buffer, 0, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(buffer, 4);
            data.CopyTo(buffer, 8);
            var crc = 0xFFFFFFFFu;
            for (var i = 4; i < data.Length + 8; i++)
            {
                crc ^= buffer[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteInt(buffer, data.Length + 8, (int)~crc);
            stream.Write(buffer);
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static byte[] Pdf(string title)
        {
            var text = title.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = "BT /F1 20 Tf 72 760 Td (" + text + ") Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (var i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
