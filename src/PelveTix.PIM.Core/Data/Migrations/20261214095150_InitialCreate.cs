/*
 * Creates the PIM schema: four tables with no outgoing foreign keys, the customer, vendor, product
 * and variant tables that point at them, and three link tables with composite keys and cascading
 * foreign keys. Up creates each principal table before any table whose foreign key names it, then
 * indexes every foreign key column that does not lead a primary key. Down drops the same tables in
 * reverse dependency order. Entity tables carry TenantId, CreatedUtc, ModifiedUtc and DeletedUtc
 * next to their own columns, while link tables carry only a required TenantId.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PelveTix.PIM.Core.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Addresses comes first because Customers and Vendors both declare foreign keys to its
            // Id column, which must exist when those tables are created.
            migrationBuilder.CreateTable(
                name: "Addresses",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Street = table.Column<string>(type: "TEXT", nullable: true),
                    PostalCode = table.Column<string>(type: "TEXT", nullable: true),
                    City = table.Column<string>(type: "TEXT", nullable: true),
                    CountryCode = table.Column<string>(type: "TEXT", nullable: true),
                    EmailAddress = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    TenantId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeletedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key and no column here points at another table, so Addresses
                    // depends on nothing else.
                    table.PrimaryKey("PK_Addresses", x => x.Id);
                });

            // Catalogs has no outgoing foreign key, because its three export template id columns
            // are plain text, so no template table has to exist first. DataEntrySource is stored
            // as the enum's integer value, and every DateTime column is typed TEXT.
            migrationBuilder.CreateTable(
                name: "Catalogs",
                columns: table => new
                {
                    CatalogId = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    FriendlyId = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    DataEntrySource = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncDateUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ExportTemplateId = table.Column<string>(type: "TEXT", nullable: true),
                    ProductExportTemplateId = table.Column<string>(type: "TEXT", nullable: true),
                    CategoryExportTemplateId = table.Column<string>(type: "TEXT", nullable: true),
                    TenantId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeletedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // CatalogId is the key that CustomerCatalogs and CatalogProductVariants
                    // reference, so both of those tables are created later.
                    table.PrimaryKey("PK_Catalogs", x => x.CatalogId);
                });

            // Categories, like Catalogs, points at nothing; it is created before Products, which
            // references its CategoryId.
            migrationBuilder.CreateTable(
                name: "Categories",
                columns: table => new
                {
                    CategoryId = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    FriendlyId = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    DataEntrySource = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncDateUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TenantId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeletedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Single-column key, reached by products through their nullable CategoryId.
                    table.PrimaryKey("PK_Categories", x => x.CategoryId);
                });

            // Customers matches the Customer entity plus the base columns: Name is required, while
            // every optional field, AnonymizedUtc included, is nullable.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    CustomerId = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    FriendlyId = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    DataEntrySource = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncDateUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    AnonymizedUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    OrganizationNumber = table.Column<string>(type: "TEXT", nullable: true),
                    GLN = table.Column<string>(type: "TEXT", nullable: true),
                    AddressId = table.Column<string>(type: "TEXT", nullable: true),
                    TenantId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeletedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // CustomerId is the key that CustomerCatalogs points at.
                    table.PrimaryKey("PK_Customers", x => x.CustomerId);
                    // AddressId is nullable and no onDelete is given, so deleting an address does
                    // not cascade to the customer, and a customer without an address stores null.
                    table.ForeignKey(
                        name: "FK_Customers_Addresses_AddressId",
                        column: x => x.AddressId,
                        principalTable: "Addresses",
                        principalColumn: "Id");
                });

            // Vendors mirrors Customers without AnonymizedUtc and comes after Addresses for the
            // same reason.
            migrationBuilder.CreateTable(
                name: "Vendors",
                columns: table => new
                {
                    VendorId = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    FriendlyId = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    DataEntrySource = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncDateUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    OrganizationNumber = table.Column<string>(type: "TEXT", nullable: true),
                    GLN = table.Column<string>(type: "TEXT", nullable: true),
                    AddressId = table.Column<string>(type: "TEXT", nullable: true),
                    TenantId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeletedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // VendorId is the key that VendorProductVariants references.
                    table.PrimaryKey("PK_Vendors", x => x.VendorId);
                    // The same optional, non-cascading address link as on Customers. Neither
                    // address index is unique, so a customer and a vendor may point at the same
                    // address row.
                    table.ForeignKey(
                        name: "FK_Vendors_Addresses_AddressId",
                        column: x => x.AddressId,
                        principalTable: "Addresses",
                        principalColumn: "Id");
                });

            // Products must come after Categories and before ProductVariants, which references
            // ProductId.
            migrationBuilder.CreateTable(
                name: "Products",
                columns: table => new
                {
                    ProductId = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    FriendlyId = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    DataEntrySource = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncDateUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CategoryId = table.Column<string>(type: "TEXT", nullable: true),
                    TenantId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeletedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // ProductId is the key that variants reference.
                    table.PrimaryKey("PK_Products", x => x.ProductId);
                    // Nullable CategoryId with no cascade: a product may have no category, and
                    // deleting a category does not remove its products.
                    table.ForeignKey(
                        name: "FK_Products_Categories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "Categories",
                        principalColumn: "CategoryId");
                });

            // First link table; both tables it points at already exist at this point.
            migrationBuilder.CreateTable(
                name: "CustomerCatalogs",
                columns: table => new
                {
                    CustomerId = table.Column<string>(type: "TEXT", nullable: false),
                    CatalogId = table.Column<string>(type: "TEXT", nullable: false),
                    TenantId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Composite key of customer and catalog: each pair can appear only once, so
                    // linking a customer to the same catalog twice is rejected. TenantId is stored
                    // but is not part of the key.
                    table.PrimaryKey("PK_CustomerCatalogs", x => new { x.CustomerId, x.CatalogId });
                    // Cascade: deleting a catalog row deletes its links to customers.
                    table.ForeignKey(
                        name: "FK_CustomerCatalogs_Catalogs_CatalogId",
                        column: x => x.CatalogId,
                        principalTable: "Catalogs",
                        principalColumn: "CatalogId",
                        onDelete: ReferentialAction.Cascade);
                    // The customer side cascades as well, so a link row never outlives either end.
                    table.ForeignKey(
                        name: "FK_CustomerCatalogs_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                });

            // ProductVariants comes after Products because of its ProductId foreign key, and
            // before both variant link tables.
            migrationBuilder.CreateTable(
                name: "ProductVariants",
                columns: table => new
                {
                    ProductVariantId = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    FriendlyId = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    DataEntrySource = table.Column<int>(type: "INTEGER", nullable: false),
                    SyncDateUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ProductId = table.Column<string>(type: "TEXT", nullable: true),
                    TenantId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ModifiedUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeletedUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // ProductVariantId is the key referenced by CatalogProductVariants and
                    // VendorProductVariants.
                    table.PrimaryKey("PK_ProductVariants", x => x.ProductVariantId);
                    // Optional, non-cascading link to the parent product; the entity's ProductName
                    // has no column here.
                    table.ForeignKey(
                        name: "FK_ProductVariants_Products_ProductId",
                        column: x => x.ProductId,
                        principalTable: "Products",
                        principalColumn: "ProductId");
                });

            // Links catalogs to variants and is created once both Catalogs and ProductVariants
            // exist.
            migrationBuilder.CreateTable(
                name: "CatalogProductVariants",
                columns: table => new
                {
                    CatalogId = table.Column<string>(type: "TEXT", nullable: false),
                    ProductVariantId = table.Column<string>(type: "TEXT", nullable: false),
                    TenantId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key orders CatalogId before ProductVariantId, so it serves lookups by
                    // catalog, while lookups by variant need the index created below.
                    table.PrimaryKey("PK_CatalogProductVariants", x => new { x.CatalogId, x.ProductVariantId });
                    // Deleting a catalog deletes its variant links.
                    table.ForeignKey(
                        name: "FK_CatalogProductVariants_Catalogs_CatalogId",
                        column: x => x.CatalogId,
                        principalTable: "Catalogs",
                        principalColumn: "CatalogId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a variant deletes its catalog links; deleting a product does not
                    // reach these rows, because Products to ProductVariants does not cascade.
                    table.ForeignKey(
                        name: "FK_CatalogProductVariants_ProductVariants_ProductVariantId",
                        column: x => x.ProductVariantId,
                        principalTable: "ProductVariants",
                        principalColumn: "ProductVariantId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links vendors to variants; it is the last table created, since it needs both Vendors
            // and ProductVariants.
            migrationBuilder.CreateTable(
                name: "VendorProductVariants",
                columns: table => new
                {
                    VendorId = table.Column<string>(type: "TEXT", nullable: false),
                    ProductVariantId = table.Column<string>(type: "TEXT", nullable: false),
                    TenantId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with VendorId, so ProductVariantId gets its own index below.
                    table.PrimaryKey("PK_VendorProductVariants", x => new { x.VendorId, x.ProductVariantId });
                    // Deleting a variant deletes its vendor links.
                    table.ForeignKey(
                        name: "FK_VendorProductVariants_ProductVariants_ProductVariantId",
                        column: x => x.ProductVariantId,
                        principalTable: "ProductVariants",
                        principalColumn: "ProductVariantId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a vendor deletes its variant links too.
                    table.ForeignKey(
                        name: "FK_VendorProductVariants_Vendors_VendorId",
                        column: x => x.VendorId,
                        principalTable: "Vendors",
                        principalColumn: "VendorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes cover the foreign key columns that do not lead a primary key. For example,
            // the key of CatalogProductVariants is (CatalogId, ProductVariantId), so searches by
            // CatalogId use the key and only ProductVariantId needs this index.
            migrationBuilder.CreateIndex(
                name: "IX_CatalogProductVariants_ProductVariantId",
                table: "CatalogProductVariants",
                column: "ProductVariantId");

            // Same reasoning: the key of CustomerCatalogs leads with CustomerId, which leaves
            // CatalogId to this index.
            migrationBuilder.CreateIndex(
                name: "IX_CustomerCatalogs_CatalogId",
                table: "CustomerCatalogs",
                column: "CatalogId");

            // Not unique, so several customers may share one address row.
            migrationBuilder.CreateIndex(
                name: "IX_Customers_AddressId",
                table: "Customers",
                column: "AddressId");

            // Serves finding a category's products through the nullable CategoryId.
            migrationBuilder.CreateIndex(
                name: "IX_Products_CategoryId",
                table: "Products",
                column: "CategoryId");

            // Serves finding a product's variants through ProductId.
            migrationBuilder.CreateIndex(
                name: "IX_ProductVariants_ProductId",
                table: "ProductVariants",
                column: "ProductId");

            // The second key column of VendorProductVariants, indexed like the one on
            // CatalogProductVariants.
            migrationBuilder.CreateIndex(
                name: "IX_VendorProductVariants_ProductVariantId",
                table: "VendorProductVariants",
                column: "ProductVariantId");

            // Non-unique index on the vendor's address link.
            migrationBuilder.CreateIndex(
                name: "IX_Vendors_AddressId",
                table: "Vendors",
                column: "AddressId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the link tables first, because each holds foreign keys into the entity
            // tables dropped after it.
            migrationBuilder.DropTable(
                name: "CatalogProductVariants");

            migrationBuilder.DropTable(
                name: "CustomerCatalogs");

            migrationBuilder.DropTable(
                name: "VendorProductVariants");

            // Catalogs can go once both catalog link tables are gone.
            migrationBuilder.DropTable(
                name: "Catalogs");

            // Customers is dropped before Addresses, which it references.
            migrationBuilder.DropTable(
                name: "Customers");

            // ProductVariants goes after its two link tables and before Products, which it
            // references.
            migrationBuilder.DropTable(
                name: "ProductVariants");

            // Vendors, like Customers, must go before Addresses.
            migrationBuilder.DropTable(
                name: "Vendors");

            // Products goes before Categories, the target of its foreign key.
            migrationBuilder.DropTable(
                name: "Products");

            // Addresses and Categories are dropped last, when no remaining table references them.
            migrationBuilder.DropTable(
                name: "Addresses");

            migrationBuilder.DropTable(
                name: "Categories");
        }
    }
}
