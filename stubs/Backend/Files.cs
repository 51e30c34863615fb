// Stand-in for the backend's file store: uploaded pictures, PDFs it makes itself (a one-page text
// PDF written here), and temporary file names that serve a file without the session headers.
using System.Text;
using _WELVOTRO.MobileCommon;

namespace Backend
{
    /// <summary>
    /// Uploaded bodies are kept in Files under a fresh GUID with a fixed JPEG type. A temporary
    /// name, a new GUID plus the stored name's extension, maps back to that GUID, and both lookups
    /// answer NotFound for an unknown or missing query value. Pdf writes five objects and records
    /// each one's character offset for the xref table, then encodes as Latin-1 so that those
    /// offsets equal byte positions.
    /// </summary>
    public class StoredFile
    {
        public byte[] Data;
        public string ContentType, Name;
    }

    public partial class State
    {
        public readonly Dictionary<string, StoredFile> Files = new();
        readonly Dictionary<string, string> temporaryNames = new();

        string Store(byte[] data, string contentType, string name)
        {
            var guid = Guid.NewGuid().ToString();
            Files[guid] = new StoredFile { Data = data, ContentType = contentType, Name = name };
            return guid;
        }

        string TemporaryName(string fileGuid)
        {
            var name = Guid.NewGuid().ToString("N") + Path.GetExtension(Files[fileGuid].Name);
            temporaryNames[name] = fileGuid;
            return name;
        }

        /// <summary>One A4 page of Helvetica text, a line per string (long lines wrapped).</summary>
        public static byte[] Pdf(params string[] lines)
        {
            var text = new StringBuilder("BT /F1 12 Tf 16 TL 56 780 Td\n");
            foreach (var line in lines.Select(m => m ?? "").SelectMany(m => m.Length == 0 ? new[] { "" } : m.Chunk(90).Select(n => new string(n))))
                text.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            text.Append("ET");
            string[] objects = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(m => pdf.Append($"{m:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>The raw picture the app posts; GroupMeetingID may come as a header.</summary>
        [Api]
        public AddFileResponse AddFile(Call c, byte[] body)
        {
            if (body.Length == 0)
                throw Error("Filen är tom.");
            return new AddFileResponse { FileGUID = Store(body, "image/jpeg", "bild.jpg") };
        }

        /// <summary>GET with ?fileGUID=.</summary>
        [Api]
        public IResult GetFile(Call c, object none) =>
            Files.TryGetValue(c.Query("fileGUID") ?? "", out var file) ? Results.Bytes(file.Data, file.ContentType) : Results.NotFound();

        [Api]
        public GetTemporaryFileNameResponse GetTemporaryFileName(Call c, GetTemporaryFileNameRequest r) =>
            Files.ContainsKey(r.FileGuid ?? "") ? new GetTemporaryFileNameResponse { TempFileName = TemporaryName(r.FileGuid) } : throw Error("Filen finns inte.");

        /// <summary>GET with ?fileName=; the app hands this URL to a PDF viewer, without headers.</summary>
        [Api(NoLogin = true)]
        public IResult GetTemporaryFile(Call c, object none) =>
            temporaryNames.TryGetValue(c.Query("fileName") ?? "", out var guid) ? Results.Bytes(Files[guid].Data, Files[guid].ContentType) : Results.NotFound();
    }
}
