/*
 * Checks the JSON converters applied through attributes: a list that may arrive as one value or as
 * an array, a birth date whose year-one value reads as null, and the date-only format sent in a
 * personal data update.
 */
using System;
using System.Collections.Generic;
using BaseTools.Core.Utility.JsonConverters;
using Elvinia.Tickets.Data.JsonConverters;
using Elvinia.Tickets.Data.Models.Requests;
using Newtonsoft.Json;
using Xunit;

namespace Elvinia.Tickets.Data.Tests
{
    public class JsonConverterTests
    {
        private class Tagged
        {
            [JsonConverter(typeof(SingleOrArrayJsonConverter<string>))]
            public List<string> Tags { get; set; }
        }

        private class BirthDate
        {
            [JsonConverter(typeof(BirthDateConverter))]
            public DateTime? Date { get; set; }
        }

        [Fact]
        public void SingleOrArray_AcceptsBothForms()
        {
            // A lone string becomes a one-item list.
            Assert.Equal(new[] { "3D" }, JsonConvert.DeserializeObject<Tagged>("{\"Tags\":\"3D\"}").Tags);
            Assert.Equal(new[] { "3D", "IMAX" }, JsonConvert.DeserializeObject<Tagged>("{\"Tags\":[\"3D\",\"IMAX\"]}").Tags);
        }

        [Fact]
        public void BirthDate_BeforeYearTwo_ReadsAsNoDate()
        {
            // 0001-01-01 at midnight is DateTime.MinValue and reads as null; a real date is kept.
            Assert.Null(JsonConvert.DeserializeObject<BirthDate>("{\"Date\":\"0001-01-01T00:00:00\"}").Date);
            Assert.Equal(new DateTime(1990, 5, 14), JsonConvert.DeserializeObject<BirthDate>("{\"Date\":\"1990-05-14T00:00:00\"}").Date);
        }

        [Fact]
        public void DateFormat_SendsTheDateWithoutTime()
        {
            // The 13:00 time is dropped, and the property is written in camel case as dateOfBirth
            // in yyyy-MM-dd form.
            var json = JsonConvert.SerializeObject(new UpdatePersonalDataRequestData { DateOfBirth = new DateTime(1990, 5, 14, 13, 0, 0) });
            Assert.Contains("\"dateOfBirth\":\"1990-05-14\"", json);
        }
    }
}
