/*
 * Checks the shared CommonM library directly, without the app driver. It covers enum descriptions,
 * the REST service contract, EAN-13 check digits and the CSV map for the duplicate barcode report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CommonM;
using CommonM.Models;
using CsvHelper;
using Xunit;

namespace MobileAppMvvm.Tests
{
    public class CommonMTests
    {
        [Fact]
        public void GetDescription_ReadsTheAttribute_AndFallsBackToTheName()
        {
            Assert.Equal("Przyjęcie zewnętrzne", DocumentType.PZ.GetDescription());
            Assert.Equal("Kompletacja MM", DocumentType.MW_K.GetDescription());
            // 12345 is not a named DocumentType, so its number comes back as text.
            Assert.Equal("12345", ((DocumentType)12345).GetDescription());
        }

        [Fact]
        public void RestGetOperations_NameEveryParameterInTheirAddress()
        {
            // Methods without WebGet get an empty parameter list, so get.UriTemplate is only read
            // when the attribute is present. Every parameter of a GET operation must appear in
            // braces in its UriTemplate.
            foreach (var operation in typeof(CommonM.Interfaces.IService).GetMethods())
            {
                var get = (System.ServiceModel.Web.WebGetAttribute)Attribute.GetCustomAttribute(operation, typeof(System.ServiceModel.Web.WebGetAttribute));
                foreach (var parameter in get == null ? new System.Reflection.ParameterInfo[0] : operation.GetParameters())
                    Assert.Contains("{" + parameter.Name + "}", get.UriTemplate);
            }
        }

        [Fact]
        public void Ean13_AddsTheCheckDigit_AndRejectsBadInput()
        {
            // By the EAN-13 rule, the digits 5,0,2,4,2,4 in odd places sum to 17 and the digits
            // 9,1,3,1,3,5 in even places sum to 22, tripled to 66. The total is 83, and (10 − 83
            // mod 10) mod 10 = 7. All zeros give 0 through that outer mod.
            Assert.Equal(7, EAN13.Checksum("590123412345"));
            Assert.Equal(0, EAN13.Checksum("000000000000"));
            Assert.Equal("5901234123457", EAN13.GetEAN13("590123412345"));
            // Too few digits, a non-digit and null must all throw ArgumentException.
            Assert.Throws<ArgumentException>(() => EAN13.Checksum("12345"));
            Assert.Throws<ArgumentException>(() => EAN13.Checksum("59012341234X"));
            Assert.Throws<ArgumentException>(() => EAN13.GetEAN13(null));
        }

        [Fact]
        public void DuplicateBarcodeReport_WritesThePolishHeaders()
        {
            var writer = new StringWriter();
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                // The class map supplies the Polish headers; CsvHelper's default line ending gives
                // the \r\n after each row.
                csv.Context.RegisterClassMap<ArticleWithDuplicateBarcodeCsvMap>();
                csv.WriteRecords(new List<ArticleWithDuplicateBarcode>
                {
                    new ArticleWithDuplicateBarcode { ArticleId = "7", ArticleBarcode = "5901234123457", ArticleName = "Klej" }
                });
            }
            Assert.Equal("Identyfikator,Kod,Nazwa\r\n7,5901234123457,Klej\r\n", writer.ToString());
        }
    }
}
