// Replacement for the maker's common library's multipart/form-data parser, which is not served:
// it hands the parsing on to Microsoft.AspNetCore.WebUtilities' MultipartReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace SelvaRia.Services.Common.MultipartParser
{
    public class MultipartFormDataParser
    {
        public MultipartFormDataParser(Stream stream)
        {
            var body = new MemoryStream();
            stream.CopyTo(body);
            // The body's first line is "--" and the boundary.
            byte[] bytes = body.ToArray();
            string boundary = Encoding.ASCII.GetString(bytes, 2, Array.IndexOf(bytes, (byte)'\r') - 2);
            body.Position = 0;

            var reader = new MultipartReader(boundary, body);
            MultipartSection section;
            while ((section = reader.ReadNextSectionAsync().GetAwaiter().GetResult()) != null)
            {
                var disposition = ContentDispositionHeaderValue.Parse(section.ContentDisposition);
                string name = HeaderUtilities.RemoveQuotes(disposition.Name).Value;
                var data = new MemoryStream();
                section.Body.CopyTo(data);
                data.Position = 0;
                if (disposition.IsFileDisposition())
                {
                    Files.Add(new FilePart { Name = name, ContentType = section.ContentType, Data = data });
                }
                else
                {
                    Parameters[name] = new ParameterPart { Name = name, Data = new StreamReader(data).ReadToEnd() };
                }
            }
        }

        public List<FilePart> Files { get; } = new List<FilePart>();

        public Dictionary<string, ParameterPart> Parameters { get; } = new Dictionary<string, ParameterPart>();
    }

    public class FilePart
    {
        public string Name { get; set; }

        public string ContentType { get; set; }

        public Stream Data { get; set; }
    }

    public class ParameterPart
    {
        public string Name { get; set; }

        public string Data { get; set; }
    }
}
