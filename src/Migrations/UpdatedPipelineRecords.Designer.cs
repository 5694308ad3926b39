#pragma warning disable 1591
using Microsoft.EntityFrameworkCore;

namespace syreren.Migrations
{
    public partial class UpdatedPipelineRecords : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            global::Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("syreren.Models.Activity", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ActivityStatusId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ActivityTypeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ActualOutcome")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("Date")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Description")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.TimeOnly?>("EndTime")
                        .HasColumnType("time");

                    b.Property<string>("ExpectedOutcome")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("GroupId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int?>("Priority")
                        .HasColumnType("int");

                    b.Property<global::System.TimeOnly?>("ReminderTime")
                        .HasColumnType("time");

                    b.Property<int?>("ReminderType")
                        .HasColumnType("int");

                    b.Property<int?>("RepeatType")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime?>("RepeatUntil")
                        .HasColumnType("datetime2");

                    b.Property<global::System.TimeOnly?>("StartTime")
                        .HasColumnType("time");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ActivityStatusId");

                    b.HasIndex("ActivityTypeId");

                    b.HasIndex("ContactId");

                    b.HasIndex("DealId");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("UserId");

                    b.ToTable("Activities");
                });

            modelBuilder.Entity("syreren.Models.ActivityLog", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ActivityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Text")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ActivityId");

                    b.HasIndex("UserId");

                    b.ToTable("ActivityLogs");
                });

            modelBuilder.Entity("syreren.Models.ActivityRecord", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ActivityStatusId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ActivityTypeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("FileExtension")
                        .HasColumnType("int");

                    b.Property<string>("FileUrl")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("ParentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("PipelineId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TeamIds")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("UserIds")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("ActivityRecords");
                });

            modelBuilder.Entity("syreren.Models.ActivityStatus", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Color")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("StatusType")
                        .IsRequired()
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("ActivityStatuses");
                });

            modelBuilder.Entity("syreren.Models.ActivityTask", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ActivityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsChecked")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("ActivityId");

                    b.ToTable("ActivityTasks");
                });

            modelBuilder.Entity("syreren.Models.ActivityTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ActivityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("ActivityId");

                    b.HasIndex("TeamId");

                    b.ToTable("ActivityTeams");
                });

            modelBuilder.Entity("syreren.Models.ActivityType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("ActivityTypes");
                });

            modelBuilder.Entity("syreren.Models.ActivityUser", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ActivityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ActivityId");

                    b.HasIndex("UserId");

                    b.ToTable("ActivityUsers");
                });

            modelBuilder.Entity("syreren.Models.AppModule", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.ToTable("AppModules");
                });

            modelBuilder.Entity("syreren.Models.AssignLicense", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("LicenseId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("PurchasedDate")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("LicenseId");

                    b.HasIndex("UserId");

                    b.ToTable("AssignLicenses");
                });

            modelBuilder.Entity("syreren.Models.Attachment", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ActivityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Extension")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FilePath")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<long>("FileSize")
                        .HasColumnType("bigint");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ProductId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ActivityId");

                    b.HasIndex("ContactId");

                    b.HasIndex("DealId");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("ProductId");

                    b.HasIndex("UserId");

                    b.ToTable("Attachments");
                });

            modelBuilder.Entity("syreren.Models.Board", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("BoardType")
                        .IsRequired()
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("Color")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid>("PipelineId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("PipelineId");

                    b.ToTable("Boards");
                });

            modelBuilder.Entity("syreren.Models.ClosedMessage", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("EmailId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("IsClosed")
                        .HasColumnType("bit");

                    b.Property<string>("MessageId")
                        .IsRequired()
                        .HasMaxLength(5000)
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EmailId");

                    b.ToTable("ClosedMessages");
                });

            modelBuilder.Entity("syreren.Models.Contact", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CountryCode")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Email")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FirstName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsActive")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<string>("LastName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Phone")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Title")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("UserId");

                    b.ToTable("Contacts");
                });

            modelBuilder.Entity("syreren.Models.ContactCustomField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("CustomFieldContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FieldValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("CustomFieldContactId");

                    b.HasIndex("OrganizationId");

                    b.ToTable("ContactCustomFields");
                });

            modelBuilder.Entity("syreren.Models.ContactDeal", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("DealId");

                    b.ToTable("ContactDeals");
                });

            modelBuilder.Entity("syreren.Models.ContactDisplayField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsCustomField")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDisplayed")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("ContactDisplayFields");
                });

            modelBuilder.Entity("syreren.Models.ContactLog", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Text")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("UserId");

                    b.ToTable("ContactLogs");
                });

            modelBuilder.Entity("syreren.Models.ContactRecord", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("FileExtension")
                        .HasColumnType("int");

                    b.Property<string>("FileUrl")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TeamIds")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("UserIds")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("ContactRecords");
                });

            modelBuilder.Entity("syreren.Models.ContactTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("TeamId");

                    b.ToTable("ContactTeams");
                });

            modelBuilder.Entity("syreren.Models.ContactUser", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("UserId");

                    b.ToTable("ContactUsers");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldContact", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int?>("CustomFieldType")
                        .HasColumnType("int");

                    b.Property<string>("DefaultValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldMultiValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsRequired")
                        .HasColumnType("bit");

                    b.Property<bool>("IsUsed")
                        .HasColumnType("bit");

                    b.Property<int?>("PhoneCharacterLength")
                        .HasColumnType("int");

                    b.Property<int?>("SubType")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("CustomFieldContacts");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldDeal", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int?>("CustomFieldType")
                        .HasColumnType("int");

                    b.Property<string>("DefaultValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldMultiValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsRequired")
                        .HasColumnType("bit");

                    b.Property<bool>("IsUsed")
                        .HasColumnType("bit");

                    b.Property<int?>("PhoneCharacterLength")
                        .HasColumnType("int");

                    b.Property<int?>("SubType")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("CustomFieldDeals");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldOrganization", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int?>("CustomFieldType")
                        .HasColumnType("int");

                    b.Property<string>("DefaultValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldMultiValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsRequired")
                        .HasColumnType("bit");

                    b.Property<bool>("IsUsed")
                        .HasColumnType("bit");

                    b.Property<int?>("PhoneCharacterLength")
                        .HasColumnType("int");

                    b.Property<int?>("SubType")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("CustomFieldOrganizations");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldProduct", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int?>("CustomFieldType")
                        .HasColumnType("int");

                    b.Property<string>("DefaultValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldMultiValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FieldName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsRequired")
                        .HasColumnType("bit");

                    b.Property<bool>("IsUsed")
                        .HasColumnType("bit");

                    b.Property<int?>("PhoneCharacterLength")
                        .HasColumnType("int");

                    b.Property<int?>("SubType")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("CustomFieldProducts");
                });

            modelBuilder.Entity("syreren.Models.Deal", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<double?>("Amount")
                        .HasColumnType("float");

                    b.Property<global::System.Guid>("BoardId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("ClosingDate")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DealTypeId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Description")
                        .HasMaxLength(5000)
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid?>("MovedFromId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("BoardId");

                    b.HasIndex("DealTypeId");

                    b.HasIndex("MovedFromId");

                    b.HasIndex("UserId");

                    b.ToTable("Deals");
                });

            modelBuilder.Entity("syreren.Models.DealCustomField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("CustomFieldDealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FieldValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("CustomFieldDealId");

                    b.HasIndex("DealId");

                    b.ToTable("DealCustomFields");
                });

            modelBuilder.Entity("syreren.Models.DealDisplayField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsCustomField")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDisplayed")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("DealDisplayFields");
                });

            modelBuilder.Entity("syreren.Models.DealLog", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Text")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("DealId");

                    b.HasIndex("UserId");

                    b.ToTable("DealLogs");
                });

            modelBuilder.Entity("syreren.Models.DealProduct", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<decimal>("Discount")
                        .HasColumnType("decimal(18,2)");

                    b.Property<decimal>("Price")
                        .HasColumnType("decimal(18,2)");

                    b.Property<global::System.Guid?>("ProductId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("Quantity")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("DealId");

                    b.HasIndex("ProductId");

                    b.ToTable("DealProducts");
                });

            modelBuilder.Entity("syreren.Models.DealReason", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("ReasonId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("DealId");

                    b.HasIndex("ReasonId");

                    b.ToTable("DealReasons");
                });

            modelBuilder.Entity("syreren.Models.DealRecord", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("BoardId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("FileExtension")
                        .HasColumnType("int");

                    b.Property<string>("FileUrl")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("PipelineId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("TeamIds")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("UserIds")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("DealRecords");
                });

            modelBuilder.Entity("syreren.Models.DealTag", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("TagId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("DealId");

                    b.HasIndex("TagId");

                    b.ToTable("DealTags");
                });

            modelBuilder.Entity("syreren.Models.DealTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("DealId");

                    b.HasIndex("TeamId");

                    b.ToTable("DealTeams");
                });

            modelBuilder.Entity("syreren.Models.DealType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("DealTypes");
                });

            modelBuilder.Entity("syreren.Models.DealUser", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("DealId");

                    b.HasIndex("UserId");

                    b.ToTable("DealUsers");
                });

            modelBuilder.Entity("syreren.Models.Email", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AccessToken")
                        .HasMaxLength(5000)
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("AccessType")
                        .HasColumnType("int");

                    b.Property<string>("AuthorizationCode")
                        .HasMaxLength(2000)
                        .HasColumnType("nvarchar(2000)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("EmailServiceProvider")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<string>("ExtExpiresOn")
                        .HasMaxLength(100)
                        .HasColumnType("nvarchar(100)");

                    b.Property<int>("IMAPPort")
                        .HasColumnType("int");

                    b.Property<string>("IMAPServer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("IdToken")
                        .HasMaxLength(5000)
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool?>("IsConnected")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDeliveryReceipt")
                        .HasColumnType("bit");

                    b.Property<bool>("IsReadReceipt")
                        .HasColumnType("bit");

                    b.Property<string>("Password")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("RefreshToken")
                        .HasMaxLength(3000)
                        .HasColumnType("nvarchar(3000)");

                    b.Property<string>("RefreshTokenExpiresOn")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<int>("SMTPPort")
                        .HasColumnType("int");

                    b.Property<string>("SMTPServer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("TokenExpiresOn")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<bool>("UseSSL")
                        .HasColumnType("bit");

                    b.Property<string>("UserEmail")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("DealId");

                    b.HasIndex("UserId");

                    b.ToTable("Emails");
                });

            modelBuilder.Entity("syreren.Models.EmailMessage", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("EmailId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("MessageId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("DealId");

                    b.HasIndex("EmailId");

                    b.HasIndex("OrganizationId");

                    b.ToTable("EmailMessages");
                });

            modelBuilder.Entity("syreren.Models.EmailReport", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AccountEmail")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("AvgResponseTime")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ClosedCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("NotRepliedCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("NotRespondedCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("OpenedCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ReadCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("RepliedCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid>("RequestedReportId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("RespondedCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SelectedAccounts")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("TotalEmailCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("UnreadCount")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("RequestedReportId");

                    b.ToTable("EmailReports");
                });

            modelBuilder.Entity("syreren.Models.EmailSignature", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Body")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("EmailId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EmailId")
                        .IsUnique()
                        .HasFilter("[EmailId] IS NOT NULL");

                    b.ToTable("EmailSignatures");
                });

            modelBuilder.Entity("syreren.Models.EmailTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("EmailId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EmailId");

                    b.HasIndex("TeamId");

                    b.ToTable("EmailTeams");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplate", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("AccessType")
                        .HasColumnType("int");

                    b.Property<string>("Body")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("EmailTemplateCategoryId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Subject")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("EmailTemplateCategoryId");

                    b.HasIndex("UserId");

                    b.ToTable("EmailTemplates");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplateCategory", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("EmailTemplateCategories");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplateTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("EmailTemplateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EmailTemplateId");

                    b.HasIndex("TeamId");

                    b.ToTable("EmailTemplateTeams");
                });

            modelBuilder.Entity("syreren.Models.EventsType", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Color")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("EventType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("EventsTypes");
                });

            modelBuilder.Entity("syreren.Models.Label", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<int?>("ChildFolderCount")
                        .HasColumnType("int");

                    b.Property<string>("ChildFolders")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Color")
                        .HasMaxLength(20)
                        .HasColumnType("nvarchar(20)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("DisplayName")
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)");

                    b.Property<global::System.Guid>("EmailId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool?>("IsCustom")
                        .HasColumnType("bit");

                    b.Property<bool?>("IsHidden")
                        .HasColumnType("bit");

                    b.Property<string>("Messages")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ParentFolderId")
                        .HasMaxLength(5000)
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SizeInBytes")
                        .HasMaxLength(5000)
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("TotalItemCount")
                        .HasColumnType("int");

                    b.Property<int?>("UnreadItemCount")
                        .HasColumnType("int");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EmailId");

                    b.ToTable("Labels");
                });

            modelBuilder.Entity("syreren.Models.License", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<double>("Amount")
                        .HasColumnType("float");

                    b.Property<global::System.Guid?>("AppModuleId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<double>("TotalUser")
                        .HasColumnType("float");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("AppModuleId");

                    b.ToTable("Licenses");
                });

            modelBuilder.Entity("syreren.Models.Note", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ActivityId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid?>("ContactId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("DealId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Notes")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ActivityId");

                    b.HasIndex("ContactId");

                    b.HasIndex("DealId");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("UserId");

                    b.ToTable("Notes");
                });

            modelBuilder.Entity("syreren.Models.NoteCategory", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("NoteCategories");
                });

            modelBuilder.Entity("syreren.Models.NoteTemplate", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<int>("AccessType")
                        .HasColumnType("int");

                    b.Property<global::System.Guid>("CategoryId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Note")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("CategoryId");

                    b.HasIndex("UserId");

                    b.ToTable("NoteTemplates");
                });

            modelBuilder.Entity("syreren.Models.NoteTemplateTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("NoteTemplateId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("NoteTemplateId");

                    b.HasIndex("TeamId");

                    b.ToTable("NoteTemplateTeams");
                });

            modelBuilder.Entity("syreren.Models.Organization", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Address")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CountryCode")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("CreatedById")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Description")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Email")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("PhoneNumber")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Website")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("UserId");

                    b.ToTable("Organizations");
                });

            modelBuilder.Entity("syreren.Models.OrganizationCustomField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("CustomFieldOrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FieldValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("CustomFieldOrganizationId");

                    b.HasIndex("OrganizationId");

                    b.ToTable("OrganizationCustomFields");
                });

            modelBuilder.Entity("syreren.Models.OrganizationDisplayField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsCustomField")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDisplayed")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("OrganizationDisplayFields");
                });

            modelBuilder.Entity("syreren.Models.OrganizationLog", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Text")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("UserId");

                    b.ToTable("OrganizationsLogs");
                });

            modelBuilder.Entity("syreren.Models.OrganizationRecord", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("FileExtension")
                        .HasColumnType("int");

                    b.Property<string>("FileUrl")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("bit");

                    b.Property<string>("TeamIds")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("UserIds")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("OrganizationRecords");
                });

            modelBuilder.Entity("syreren.Models.OrganizationTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("TeamId");

                    b.ToTable("OrganizationTeams");
                });

            modelBuilder.Entity("syreren.Models.OrganizationUser", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("OrganizationId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("OrganizationId");

                    b.HasIndex("UserId");

                    b.ToTable("OrganizationUsers");
                });

            modelBuilder.Entity("syreren.Models.Permission", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("AppModuleId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsCloned")
                        .HasColumnType("bit");

                    b.Property<bool>("IsCreate")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDelete")
                        .HasColumnType("bit");

                    b.Property<bool>("IsUpdate")
                        .HasColumnType("bit");

                    b.Property<bool>("IsView")
                        .HasColumnType("bit");

                    b.Property<global::System.Guid>("RoleId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("VisibilityLevel")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("AppModuleId");

                    b.HasIndex("RoleId");

                    b.ToTable("Permissions");
                });

            modelBuilder.Entity("syreren.Models.Pipeline", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsPin")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("ParentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    b.HasIndex("UserId");

                    b.ToTable("Pipelines");
                });

            modelBuilder.Entity("syreren.Models.PipelineRecord", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("FileExtension")
                        .HasColumnType("int");

                    b.Property<string>("FileUrl")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsCompleted")
                        .HasColumnType("bit");

                    b.Property<string>("TeamIds")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("UserIds")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("PipelineRecords");
                });

            modelBuilder.Entity("syreren.Models.PipelineTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("PipelineId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("PipelineId");

                    b.HasIndex("TeamId");

                    b.ToTable("PipelineTeams");
                });

            modelBuilder.Entity("syreren.Models.PipelineUser", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("PipelineId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("PipelineId");

                    b.HasIndex("UserId");

                    b.ToTable("PipelineUsers");
                });

            modelBuilder.Entity("syreren.Models.Product", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("CreatedById")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid>("PipelineId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<decimal>("Price")
                        .HasColumnType("decimal(10,2)");

                    b.Property<string>("ProductId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("CreatedById");

                    b.HasIndex("PipelineId");

                    b.HasIndex("UserId");

                    b.ToTable("Products");
                });

            modelBuilder.Entity("syreren.Models.ProductCustomField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("CustomFieldProductId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("FieldValue")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("ProductId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("CustomFieldProductId");

                    b.HasIndex("ProductId");

                    b.ToTable("ProductCustomFields");
                });

            modelBuilder.Entity("syreren.Models.ProductDisplayField", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("Index")
                        .HasColumnType("int");

                    b.Property<bool>("IsCustomField")
                        .HasColumnType("bit");

                    b.Property<bool>("IsDisplayed")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("ProductDisplayFields");
                });

            modelBuilder.Entity("syreren.Models.ProductLog", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("ProductId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Text")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("ProductId");

                    b.HasIndex("UserId");

                    b.ToTable("ProductLogs");
                });

            modelBuilder.Entity("syreren.Models.Reason", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("ReasonType")
                        .HasColumnType("int");

                    b.Property<string>("Remarks")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Title")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("Reasons");
                });

            modelBuilder.Entity("syreren.Models.RequestedReport", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("FromDate")
                        .HasColumnType("datetime2");

                    b.Property<bool>("IsReportGenerated")
                        .HasColumnType("bit");

                    b.Property<string>("SelectedAccounts")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SelectedFilters")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("ToDate")
                        .HasColumnType("datetime2");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("RequestedReports");
                });

            modelBuilder.Entity("syreren.Models.Role", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("Roles");
                });

            modelBuilder.Entity("syreren.Models.Tag", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("Tags");
                });

            modelBuilder.Entity("syreren.Models.Team", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid?>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("Teams");
                });

            modelBuilder.Entity("syreren.Models.User", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("CountryCode")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Designation")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Email")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime?>("EmailOTPTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("EmailOtp")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("FacebookLink")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IsEmailEnable")
                        .HasColumnType("bit");

                    b.Property<bool>("IsFirstLogin")
                        .HasColumnType("bit");

                    b.Property<bool>("IsPhoneEnable")
                        .HasColumnType("bit");

                    b.Property<string>("LinkedinLink")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Otp")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("ParentId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Password")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Phone")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("PhoneOTP")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime?>("PhoneOTPTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("ProfileImage")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.Guid?>("RoleId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("TwitterLink")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("WebsiteLink")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    b.HasIndex("RoleId");

                    b.ToTable("Users");
                });

            modelBuilder.Entity("syreren.Models.UserOrganization", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Address")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("City")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Country")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("CreatedById")
                        .HasColumnType("uniqueidentifier");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsOrganization")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("PhoneNumber")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("State")
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ZipCode")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("UserOrganizations");
                });

            modelBuilder.Entity("syreren.Models.UserSetting", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<string>("Currency")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("DateFormat")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("NotRespondedHours")
                        .HasColumnType("int");

                    b.Property<string>("TimeFormat")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("TimeZone")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("UserId")
                        .IsUnique();

                    b.ToTable("UserSettings");
                });

            modelBuilder.Entity("syreren.Models.UserTeam", b =>
                {
                    b.Property<global::System.Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<global::System.DateTime>("UpdatedAt")
                        .HasColumnType("datetime2");

                    b.Property<global::System.Guid>("UserId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("Id");

                    b.HasIndex("TeamId");

                    b.HasIndex("UserId");

                    b.ToTable("UserTeams");
                });

            modelBuilder.Entity("syreren.Models.Activity", b =>
                {
                    b.HasOne("syreren.Models.ActivityStatus", "ActivityStatus")
                        .WithMany("Activities")
                        .HasForeignKey("ActivityStatusId");

                    b.HasOne("syreren.Models.ActivityType", "ActivityType")
                        .WithMany("Activities")
                        .HasForeignKey("ActivityTypeId");

                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany("Activities")
                        .HasForeignKey("ContactId");

                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("Activities")
                        .HasForeignKey("DealId");

                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany("Activities")
                        .HasForeignKey("OrganizationId");

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Activities")
                        .HasForeignKey("UserId");

                    b.Navigation("ActivityStatus");

                    b.Navigation("ActivityType");

                    b.Navigation("Contact");

                    b.Navigation("Deal");

                    b.Navigation("Organization");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ActivityLog", b =>
                {
                    b.HasOne("syreren.Models.Activity", "Activity")
                        .WithMany("ActivityLogs")
                        .HasForeignKey("ActivityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ActivityLogs")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Activity");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ActivityStatus", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ActivityStatuses")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ActivityTask", b =>
                {
                    b.HasOne("syreren.Models.Activity", "Activity")
                        .WithMany("ActivityTasks")
                        .HasForeignKey("ActivityId");

                    b.Navigation("Activity");
                });

            modelBuilder.Entity("syreren.Models.ActivityTeam", b =>
                {
                    b.HasOne("syreren.Models.Activity", "Activity")
                        .WithMany("ActivityTeams")
                        .HasForeignKey("ActivityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("ActivityTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Activity");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.ActivityType", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ActivityTypes")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ActivityUser", b =>
                {
                    b.HasOne("syreren.Models.Activity", "Activity")
                        .WithMany("ActivityUsers")
                        .HasForeignKey("ActivityId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ActivityUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Activity");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.AssignLicense", b =>
                {
                    b.HasOne("syreren.Models.License", "License")
                        .WithMany("AssignLicenses")
                        .HasForeignKey("LicenseId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("AssignLicenses")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("License");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Attachment", b =>
                {
                    b.HasOne("syreren.Models.Activity", "Activity")
                        .WithMany("Attachments")
                        .HasForeignKey("ActivityId");

                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany("Attachments")
                        .HasForeignKey("ContactId");

                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("Attachments")
                        .HasForeignKey("DealId");

                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany("Attachments")
                        .HasForeignKey("OrganizationId");

                    b.HasOne("syreren.Models.Product", "Product")
                        .WithMany()
                        .HasForeignKey("ProductId");

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Attachments")
                        .HasForeignKey("UserId");

                    b.Navigation("Activity");

                    b.Navigation("Contact");

                    b.Navigation("Deal");

                    b.Navigation("Organization");

                    b.Navigation("Product");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Board", b =>
                {
                    b.HasOne("syreren.Models.Pipeline", "Pipeline")
                        .WithMany("Boards")
                        .HasForeignKey("PipelineId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Pipeline");
                });

            modelBuilder.Entity("syreren.Models.ClosedMessage", b =>
                {
                    b.HasOne("syreren.Models.Email", "Email")
                        .WithMany("ClosedMessages")
                        .HasForeignKey("EmailId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Email");
                });

            modelBuilder.Entity("syreren.Models.Contact", b =>
                {
                    b.HasOne("syreren.Models.Contact", null)
                        .WithMany("ContactEmails")
                        .HasForeignKey("ContactId");

                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany("Contacts")
                        .HasForeignKey("OrganizationId");

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Contacts")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Organization");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ContactCustomField", b =>
                {
                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany("ContactCustomFields")
                        .HasForeignKey("ContactId");

                    b.HasOne("syreren.Models.CustomFieldContact", "CustomFieldContact")
                        .WithMany("ContactCustomFields")
                        .HasForeignKey("CustomFieldContactId");

                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany()
                        .HasForeignKey("OrganizationId");

                    b.Navigation("Contact");

                    b.Navigation("CustomFieldContact");

                    b.Navigation("Organization");
                });

            modelBuilder.Entity("syreren.Models.ContactDeal", b =>
                {
                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany("ContactDeals")
                        .HasForeignKey("ContactId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("ContactDeals")
                        .HasForeignKey("DealId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Contact");

                    b.Navigation("Deal");
                });

            modelBuilder.Entity("syreren.Models.ContactDisplayField", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ContactDisplayFields")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ContactLog", b =>
                {
                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany("ContactLogs")
                        .HasForeignKey("ContactId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ContactLogs")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Contact");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ContactTeam", b =>
                {
                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany("ContactTeams")
                        .HasForeignKey("ContactId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("ContactTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Contact");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.ContactUser", b =>
                {
                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany("ContactUsers")
                        .HasForeignKey("ContactId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ContactUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Contact");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldContact", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ContactCustomFields")
                        .HasForeignKey("UserId");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldDeal", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("DealCustomFields")
                        .HasForeignKey("UserId");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldOrganization", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("OrganizationCustomFields")
                        .HasForeignKey("UserId");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldProduct", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ProductCustomFields")
                        .HasForeignKey("UserId");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Deal", b =>
                {
                    b.HasOne("syreren.Models.Board", "Board")
                        .WithMany("Deals")
                        .HasForeignKey("BoardId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("syreren.Models.DealType", "DealType")
                        .WithMany("Deals")
                        .HasForeignKey("DealTypeId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("syreren.Models.Board", "MovedFrom")
                        .WithMany("MovedDeals")
                        .HasForeignKey("MovedFromId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Deals")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Board");

                    b.Navigation("DealType");

                    b.Navigation("MovedFrom");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.DealCustomField", b =>
                {
                    b.HasOne("syreren.Models.CustomFieldDeal", "CustomFieldDeal")
                        .WithMany("DealCustomFields")
                        .HasForeignKey("CustomFieldDealId");

                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("DealCustomFields")
                        .HasForeignKey("DealId");

                    b.Navigation("CustomFieldDeal");

                    b.Navigation("Deal");
                });

            modelBuilder.Entity("syreren.Models.DealDisplayField", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("DealDisplayFields")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.DealLog", b =>
                {
                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("DealLogs")
                        .HasForeignKey("DealId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("DealLogs")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Deal");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.DealProduct", b =>
                {
                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("DealProducts")
                        .HasForeignKey("DealId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Product", "Product")
                        .WithMany("DealProducts")
                        .HasForeignKey("ProductId");

                    b.Navigation("Deal");

                    b.Navigation("Product");
                });

            modelBuilder.Entity("syreren.Models.DealReason", b =>
                {
                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("DealReasons")
                        .HasForeignKey("DealId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Reason", "Reason")
                        .WithMany("DealReasons")
                        .HasForeignKey("ReasonId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Deal");

                    b.Navigation("Reason");
                });

            modelBuilder.Entity("syreren.Models.DealTag", b =>
                {
                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("DealTags")
                        .HasForeignKey("DealId");

                    b.HasOne("syreren.Models.Tag", "Tag")
                        .WithMany("DealTags")
                        .HasForeignKey("TagId");

                    b.Navigation("Deal");

                    b.Navigation("Tag");
                });

            modelBuilder.Entity("syreren.Models.DealTeam", b =>
                {
                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("DealTeams")
                        .HasForeignKey("DealId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("DealTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Deal");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.DealType", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("DealTypes")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.DealUser", b =>
                {
                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("DealUsers")
                        .HasForeignKey("DealId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("DealUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Deal");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Email", b =>
                {
                    b.HasOne("syreren.Models.Deal", null)
                        .WithMany("DealEmails")
                        .HasForeignKey("DealId");

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.EmailMessage", b =>
                {
                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("EmailMessages")
                        .HasForeignKey("DealId");

                    b.HasOne("syreren.Models.Email", "Email")
                        .WithMany("Messages")
                        .HasForeignKey("EmailId");

                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany()
                        .HasForeignKey("OrganizationId");

                    b.Navigation("Contact");

                    b.Navigation("Deal");

                    b.Navigation("Email");

                    b.Navigation("Organization");
                });

            modelBuilder.Entity("syreren.Models.EmailReport", b =>
                {
                    b.HasOne("syreren.Models.RequestedReport", "RequestedReport")
                        .WithMany("Reports")
                        .HasForeignKey("RequestedReportId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("RequestedReport");
                });

            modelBuilder.Entity("syreren.Models.EmailSignature", b =>
                {
                    b.HasOne("syreren.Models.Email", "Email")
                        .WithOne("EmailSignature")
                        .HasForeignKey("syreren.Models.EmailSignature", "EmailId");

                    b.Navigation("Email");
                });

            modelBuilder.Entity("syreren.Models.EmailTeam", b =>
                {
                    b.HasOne("syreren.Models.Email", "Email")
                        .WithMany("EmailTeams")
                        .HasForeignKey("EmailId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("EmailTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Email");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplate", b =>
                {
                    b.HasOne("syreren.Models.EmailTemplateCategory", "EmailTemplateCategory")
                        .WithMany("EmailTemplates")
                        .HasForeignKey("EmailTemplateCategoryId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("EmailTemplates")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("EmailTemplateCategory");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplateCategory", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("EmailTemplateCategories")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplateTeam", b =>
                {
                    b.HasOne("syreren.Models.EmailTemplate", "EmailTemplate")
                        .WithMany("EmailTemplateTeams")
                        .HasForeignKey("EmailTemplateId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("EmailTemplateTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("EmailTemplate");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.EventsType", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Label", b =>
                {
                    b.HasOne("syreren.Models.Email", "Email")
                        .WithMany("Labels")
                        .HasForeignKey("EmailId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Email");
                });

            modelBuilder.Entity("syreren.Models.License", b =>
                {
                    b.HasOne("syreren.Models.AppModule", "AppModule")
                        .WithMany()
                        .HasForeignKey("AppModuleId");

                    b.Navigation("AppModule");
                });

            modelBuilder.Entity("syreren.Models.Note", b =>
                {
                    b.HasOne("syreren.Models.Activity", "Activity")
                        .WithMany("Notes")
                        .HasForeignKey("ActivityId");

                    b.HasOne("syreren.Models.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("syreren.Models.Deal", "Deal")
                        .WithMany("Notes")
                        .HasForeignKey("DealId");

                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany("Notes")
                        .HasForeignKey("OrganizationId");

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Notes")
                        .HasForeignKey("UserId");

                    b.Navigation("Activity");

                    b.Navigation("Contact");

                    b.Navigation("Deal");

                    b.Navigation("Organization");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.NoteCategory", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("NoteCategories")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.NoteTemplate", b =>
                {
                    b.HasOne("syreren.Models.NoteCategory", "Category")
                        .WithMany("Templates")
                        .HasForeignKey("CategoryId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("NoteTemplates")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Category");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.NoteTemplateTeam", b =>
                {
                    b.HasOne("syreren.Models.NoteTemplate", "NoteTemplate")
                        .WithMany("NoteTemplateTeams")
                        .HasForeignKey("NoteTemplateId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("NoteTemplateTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("NoteTemplate");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.Organization", b =>
                {
                    b.HasOne("syreren.Models.User", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("syreren.Models.Organization", null)
                        .WithMany("OrganizationEmails")
                        .HasForeignKey("OrganizationId");

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Organizations")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CreatedBy");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.OrganizationCustomField", b =>
                {
                    b.HasOne("syreren.Models.CustomFieldOrganization", "CustomFieldOrganization")
                        .WithMany("OrganizationCustomFields")
                        .HasForeignKey("CustomFieldOrganizationId");

                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany("OrganizationCustomFields")
                        .HasForeignKey("OrganizationId");

                    b.Navigation("CustomFieldOrganization");

                    b.Navigation("Organization");
                });

            modelBuilder.Entity("syreren.Models.OrganizationDisplayField", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("OrganizationDisplayFields")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.OrganizationLog", b =>
                {
                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany()
                        .HasForeignKey("OrganizationId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("OrganizationLogs")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Organization");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.OrganizationTeam", b =>
                {
                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany("OrganizationTeams")
                        .HasForeignKey("OrganizationId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("OrganizationTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Organization");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.OrganizationUser", b =>
                {
                    b.HasOne("syreren.Models.Organization", "Organization")
                        .WithMany("OrganizationUsers")
                        .HasForeignKey("OrganizationId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("OrganizationUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Organization");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Permission", b =>
                {
                    b.HasOne("syreren.Models.AppModule", "AppModule")
                        .WithMany()
                        .HasForeignKey("AppModuleId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Role", "Role")
                        .WithMany("Permissions")
                        .HasForeignKey("RoleId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("AppModule");

                    b.Navigation("Role");
                });

            modelBuilder.Entity("syreren.Models.Pipeline", b =>
                {
                    b.HasOne("syreren.Models.Pipeline", "Parent")
                        .WithMany("Children")
                        .HasForeignKey("ParentId");

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Pipelines")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

                    b.Navigation("Parent");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.PipelineTeam", b =>
                {
                    b.HasOne("syreren.Models.Pipeline", "Pipeline")
                        .WithMany("PipelineTeams")
                        .HasForeignKey("PipelineId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("PipelineTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Pipeline");

                    b.Navigation("Team");
                });

            modelBuilder.Entity("syreren.Models.PipelineUser", b =>
                {
                    b.HasOne("syreren.Models.Pipeline", "Pipeline")
                        .WithMany("PipelineUsers")
                        .HasForeignKey("PipelineId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("PipelineUsers")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Pipeline");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Product", b =>
                {
                    b.HasOne("syreren.Models.User", "CreatedBy")
                        .WithMany()
                        .HasForeignKey("CreatedById")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("syreren.Models.Pipeline", "Pipeline")
                        .WithMany("Products")
                        .HasForeignKey("PipelineId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId");

                    b.Navigation("CreatedBy");

                    b.Navigation("Pipeline");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ProductCustomField", b =>
                {
                    b.HasOne("syreren.Models.CustomFieldProduct", "CustomFieldProduct")
                        .WithMany("ProductCustomFields")
                        .HasForeignKey("CustomFieldProductId");

                    b.HasOne("syreren.Models.Product", "Product")
                        .WithMany("ProductCustomFields")
                        .HasForeignKey("ProductId");

                    b.Navigation("CustomFieldProduct");

                    b.Navigation("Product");
                });

            modelBuilder.Entity("syreren.Models.ProductDisplayField", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ProductDisplayFields")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.ProductLog", b =>
                {
                    b.HasOne("syreren.Models.Product", "Product")
                        .WithMany("Logs")
                        .HasForeignKey("ProductId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("ProductLogs")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Product");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Reason", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Reasons")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.RequestedReport", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("RequestedReports")
                        .HasForeignKey("UserId");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Role", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Roles")
                        .HasForeignKey("UserId");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Tag", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Tags")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Team", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("Teams")
                        .HasForeignKey("UserId");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.User", b =>
                {
                    b.HasOne("syreren.Models.User", "Parent")
                        .WithMany("Users")
                        .HasForeignKey("ParentId");

                    b.HasOne("syreren.Models.Role", "Role")
                        .WithMany("Users")
                        .HasForeignKey("RoleId");

                    b.Navigation("Parent");

                    b.Navigation("Role");
                });

            modelBuilder.Entity("syreren.Models.UserOrganization", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.UserSetting", b =>
                {
                    b.HasOne("syreren.Models.User", "User")
                        .WithOne("Setting")
                        .HasForeignKey("syreren.Models.UserSetting", "UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.UserTeam", b =>
                {
                    b.HasOne("syreren.Models.Team", "Team")
                        .WithMany("UserTeams")
                        .HasForeignKey("TeamId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("syreren.Models.User", "User")
                        .WithMany("UserTeams")
                        .HasForeignKey("UserId")
                        .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Team");

                    b.Navigation("User");
                });

            modelBuilder.Entity("syreren.Models.Activity", b =>
                {
                    b.Navigation("ActivityLogs");

                    b.Navigation("ActivityTasks");

                    b.Navigation("ActivityTeams");

                    b.Navigation("ActivityUsers");

                    b.Navigation("Attachments");

                    b.Navigation("Notes");
                });

            modelBuilder.Entity("syreren.Models.ActivityStatus", b =>
                {
                    b.Navigation("Activities");
                });

            modelBuilder.Entity("syreren.Models.ActivityType", b =>
                {
                    b.Navigation("Activities");
                });

            modelBuilder.Entity("syreren.Models.Board", b =>
                {
                    b.Navigation("Deals");

                    b.Navigation("MovedDeals");
                });

            modelBuilder.Entity("syreren.Models.Contact", b =>
                {
                    b.Navigation("Activities");

                    b.Navigation("Attachments");

                    b.Navigation("ContactCustomFields");

                    b.Navigation("ContactDeals");

                    b.Navigation("ContactEmails");

                    b.Navigation("ContactLogs");

                    b.Navigation("ContactTeams");

                    b.Navigation("ContactUsers");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldContact", b =>
                {
                    b.Navigation("ContactCustomFields");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldDeal", b =>
                {
                    b.Navigation("DealCustomFields");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldOrganization", b =>
                {
                    b.Navigation("OrganizationCustomFields");
                });

            modelBuilder.Entity("syreren.Models.CustomFieldProduct", b =>
                {
                    b.Navigation("ProductCustomFields");
                });

            modelBuilder.Entity("syreren.Models.Deal", b =>
                {
                    b.Navigation("Activities");

                    b.Navigation("Attachments");

                    b.Navigation("ContactDeals");

                    b.Navigation("DealCustomFields");

                    b.Navigation("DealEmails");

                    b.Navigation("DealLogs");

                    b.Navigation("DealProducts");

                    b.Navigation("DealReasons");

                    b.Navigation("DealTags");

                    b.Navigation("DealTeams");

                    b.Navigation("DealUsers");

                    b.Navigation("EmailMessages");

                    b.Navigation("Notes");
                });

            modelBuilder.Entity("syreren.Models.DealType", b =>
                {
                    b.Navigation("Deals");
                });

            modelBuilder.Entity("syreren.Models.Email", b =>
                {
                    b.Navigation("ClosedMessages");

                    b.Navigation("EmailSignature");

                    b.Navigation("EmailTeams");

                    b.Navigation("Labels");

                    b.Navigation("Messages");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplate", b =>
                {
                    b.Navigation("EmailTemplateTeams");
                });

            modelBuilder.Entity("syreren.Models.EmailTemplateCategory", b =>
                {
                    b.Navigation("EmailTemplates");
                });

            modelBuilder.Entity("syreren.Models.License", b =>
                {
                    b.Navigation("AssignLicenses");
                });

            modelBuilder.Entity("syreren.Models.NoteCategory", b =>
                {
                    b.Navigation("Templates");
                });

            modelBuilder.Entity("syreren.Models.NoteTemplate", b =>
                {
                    b.Navigation("NoteTemplateTeams");
                });

            modelBuilder.Entity("syreren.Models.Organization", b =>
                {
                    b.Navigation("Activities");

                    b.Navigation("Attachments");

                    b.Navigation("Contacts");

                    b.Navigation("Notes");

                    b.Navigation("OrganizationCustomFields");

                    b.Navigation("OrganizationEmails");

                    b.Navigation("OrganizationTeams");

                    b.Navigation("OrganizationUsers");
                });

            modelBuilder.Entity("syreren.Models.Pipeline", b =>
                {
                    b.Navigation("Boards");

                    b.Navigation("Children");

                    b.Navigation("PipelineTeams");

                    b.Navigation("PipelineUsers");

                    b.Navigation("Products");
                });

            modelBuilder.Entity("syreren.Models.Product", b =>
                {
                    b.Navigation("DealProducts");

                    b.Navigation("Logs");

                    b.Navigation("ProductCustomFields");
                });

            modelBuilder.Entity("syreren.Models.Reason", b =>
                {
                    b.Navigation("DealReasons");
                });

            modelBuilder.Entity("syreren.Models.RequestedReport", b =>
                {
                    b.Navigation("Reports");
                });

            modelBuilder.Entity("syreren.Models.Role", b =>
                {
                    b.Navigation("Permissions");

                    b.Navigation("Users");
                });

            modelBuilder.Entity("syreren.Models.Tag", b =>
                {
                    b.Navigation("DealTags");
                });

            modelBuilder.Entity("syreren.Models.Team", b =>
                {
                    b.Navigation("ActivityTeams");

                    b.Navigation("ContactTeams");

                    b.Navigation("DealTeams");

                    b.Navigation("EmailTeams");

                    b.Navigation("EmailTemplateTeams");

                    b.Navigation("NoteTemplateTeams");

                    b.Navigation("OrganizationTeams");

                    b.Navigation("PipelineTeams");

                    b.Navigation("UserTeams");
                });

            modelBuilder.Entity("syreren.Models.User", b =>
                {
                    b.Navigation("Activities");

                    b.Navigation("ActivityLogs");

                    b.Navigation("ActivityStatuses");

                    b.Navigation("ActivityTypes");

                    b.Navigation("ActivityUsers");

                    b.Navigation("AssignLicenses");

                    b.Navigation("Attachments");

                    b.Navigation("ContactCustomFields");

                    b.Navigation("ContactDisplayFields");

                    b.Navigation("ContactLogs");

                    b.Navigation("ContactUsers");

                    b.Navigation("Contacts");

                    b.Navigation("DealCustomFields");

                    b.Navigation("DealDisplayFields");

                    b.Navigation("DealLogs");

                    b.Navigation("DealTypes");

                    b.Navigation("DealUsers");

                    b.Navigation("Deals");

                    b.Navigation("EmailTemplateCategories");

                    b.Navigation("EmailTemplates");

                    b.Navigation("NoteCategories");

                    b.Navigation("NoteTemplates");

                    b.Navigation("Notes");

                    b.Navigation("OrganizationCustomFields");

                    b.Navigation("OrganizationDisplayFields");

                    b.Navigation("OrganizationLogs");

                    b.Navigation("OrganizationUsers");

                    b.Navigation("Organizations");

                    b.Navigation("PipelineUsers");

                    b.Navigation("Pipelines");

                    b.Navigation("ProductCustomFields");

                    b.Navigation("ProductDisplayFields");

                    b.Navigation("ProductLogs");

                    b.Navigation("Reasons");

                    b.Navigation("RequestedReports");

                    b.Navigation("Roles");

                    b.Navigation("Setting")
                        .IsRequired();

                    b.Navigation("Tags");

                    b.Navigation("Teams");

                    b.Navigation("UserTeams");

                    b.Navigation("Users");
                });
#pragma warning restore 612, 618
        }
    }
}
