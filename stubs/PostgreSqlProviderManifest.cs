// Stand-in: the store types of the EF6 provider for PostgreSQL (see PostgreSqlProviderServices).
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;

namespace BackEnd.Stubs
{
    public sealed class PostgreSqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "15";

        /// <summary>
        /// Lists one store type for each of six kinds, while the Npgsql EF6 manifest also lists
        /// types such as numeric, float8, uuid and bytea.
        /// </summary>
        private const string ManifestXml =
            "<ProviderManifest Namespace=\"PostgreSQL\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>" +
            "<Type Name=\"int2\" PrimitiveTypeKind=\"Int16\" /><Type Name=\"int4\" PrimitiveTypeKind=\"Int32\" />" +
            "<Type Name=\"int8\" PrimitiveTypeKind=\"Int64\" /><Type Name=\"bool\" PrimitiveTypeKind=\"Boolean\" />" +
            "<Type Name=\"text\" PrimitiveTypeKind=\"String\"><FacetDescriptions><MaxLength DefaultValue=\"1073741823\" Constant=\"true\" />" +
            "<Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" /></FacetDescriptions></Type>" +
            "<Type Name=\"timestamp\" PrimitiveTypeKind=\"DateTime\"><FacetDescriptions><Precision DefaultValue=\"6\" Constant=\"true\" />" +
            "</FacetDescriptions></Type>" +
            "</Types></ProviderManifest>";

        public static readonly PostgreSqlProviderManifest Instance = new PostgreSqlProviderManifest();

        private PostgreSqlProviderManifest() : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (edmType.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false);
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(edmType, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmType);
            }
        }

        /// <summary>The store type listed for the EDM type's kind; the manifest lists one a kind.</summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var storeType = GetStoreTypes().FirstOrDefault(t => t.PrimitiveTypeKind == kind);
            if (storeType == null)
            {
                throw new NotSupportedException("No PostgreSQL store type for " + edmType.EdmType.Name);
            }

            return TypeUsage.CreateDefaultTypeUsage(storeType);
        }

        /// <summary>
        /// Throws for every request, unlike a full EF6 provider manifest, which returns the store
        /// schema definition and mapping here.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException(informationType);
        }
    }
}
