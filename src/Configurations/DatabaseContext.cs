using syreren.Models;
using Microsoft.EntityFrameworkCore;

namespace syreren.Configurations
{
    public class DatabaseContext : DbContext
    {
        public DatabaseContext(DbContextOptions<DatabaseContext> options) : base(options)
        {
        }

        public DbSet<Activity> Activities { get; set; }
        public DbSet<ActivityLog> ActivityLogs { get; set; }
        public DbSet<ActivityRecord> ActivityRecords { get; set; }
        public DbSet<ActivityStatus> ActivityStatuses { get; set; }
        public DbSet<ActivityTask> ActivityTasks { get; set; }
        public DbSet<ActivityTeam> ActivityTeams { get; set; }
        public DbSet<ActivityType> ActivityTypes { get; set; }
        public DbSet<ActivityUser> ActivityUsers { get; set; }
        public DbSet<AppModule> AppModules { get; set; }
        public DbSet<Attachment> Attachments { get; set; }
        public DbSet<Board> Boards { get; set; }
        public DbSet<ContactCustomField> ContactCustomFields { get; set; }
        public DbSet<ContactDeal> ContactDeals { get; set; }
        public DbSet<ContactDisplayField> ContactDisplayFields { get; set; }
        public DbSet<ContactLog> ContactLogs { get; set; }
        public DbSet<ContactTeam> ContactTeams { get; set; }
        public DbSet<ContactUser> ContactUsers { get; set; }
        public DbSet<Contact> Contacts { get; set; }
        public DbSet<CustomFieldContact> CustomFieldContacts { get; set; }
        public DbSet<CustomFieldDeal> CustomFieldDeals { get; set; }
        public DbSet<DealCustomField> DealCustomFields { get; set; }
        public DbSet<DealDisplayField> DealDisplayFields { get; set; }
        public DbSet<DealLog> DealLogs { get; set; }
        public DbSet<DealProduct> DealProducts { get; set; }
        public DbSet<DealReason> DealReasons { get; set; }
        public DbSet<DealTag> DealTags { get; set; }
        public DbSet<DealTeam> DealTeams { get; set; }
        public DbSet<DealType> DealTypes { get; set; }
        public DbSet<DealUser> DealUsers { get; set; }
        public DbSet<Deal> Deals { get; set; }
        public DbSet<EmailMessage> EmailMessages { get; set; }
        public DbSet<EmailTeam> EmailTeams { get; set; }
        public DbSet<Email> Emails { get; set; }
        public DbSet<Pipeline> Pipelines { get; set; }
        public DbSet<UserTeam> UserTeams { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Note> Notes { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductLog> ProductLogs { get; set; }
        public DbSet<PipelineTeam> PipelineTeams { get; set; }
        public DbSet<PipelineUser> PipelineUsers { get; set; }
        public DbSet<UserPipelineSettings> UserPipelineSettings { get; set; }
        public DbSet<Permission> Permissions { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<Tag> Tags { get; set; }
        public DbSet<Team> Teams { get; set; }
        public DbSet<UserSetting> UserSettings { get; set; }
        public DbSet<Reason> Reasons { get; set; }
        public DbSet<ReasonRemark> ReasonRemarks { get; set; }
        public DbSet<RequestedReport> RequestedReports { get; set; }
        public DbSet<OrganizationLog> OrganizationsLogs { get; set; }
        public DbSet<Organization> Organizations { get; set; }
        public DbSet<OrganizationDisplayField> OrganizationDisplayFields { get; set; }
        public DbSet<DealRecord> DealRecords { get; set; }
        public DbSet<ContactRecord> ContactRecords { get; set; }
        public DbSet<OrganizationRecord> OrganizationRecords { get; set; }
        public DbSet<PipelineRecord> PipelineRecords { get; set; }
        public DbSet<OrganizationUser> OrganizationUsers { get; set; }
        public DbSet<OrganizationTeam> OrganizationTeams { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Seeder();

            // Entities with two navigations to the same type, paired as the model snapshot pairs them.
            modelBuilder.Entity<Organization>().HasOne(o => o.User).WithMany(u => u.Organizations).HasForeignKey(o => o.UserId);
            modelBuilder.Entity<Organization>().HasOne(o => o.CreatedBy).WithMany().HasForeignKey(o => o.CreatedById).OnDelete(DeleteBehavior.Restrict);
            modelBuilder.Entity<Product>().HasOne(p => p.User).WithMany().HasForeignKey(p => p.UserId);
            modelBuilder.Entity<Product>().HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.Restrict);
            modelBuilder.Entity<Pipeline>().HasOne(p => p.Parent).WithMany(p => p.Children).HasForeignKey(p => p.ParentId);
            // Soft-deleted rows are hidden; the IgnoreQueryFilters calls in PipelineRepo.cs presume these filters.
            modelBuilder.Entity<Pipeline>().HasQueryFilter(p => !p.IsDeleted);
            modelBuilder.Entity<Board>().HasQueryFilter(b => !b.IsDeleted);
            modelBuilder.Entity<Deal>().HasQueryFilter(d => !d.IsDeleted);
            modelBuilder.Entity<Activity>().HasQueryFilter(a => !a.IsDeleted);
            modelBuilder.Entity<Product>().HasQueryFilter(p => !p.IsDeleted);
            modelBuilder.Entity<Contact>().HasQueryFilter(c => !c.IsDeleted);
            // A removed board keeps its deals, as the model snapshot has it.
            modelBuilder.Entity<Deal>().HasOne(d => d.Board).WithMany(b => b.Deals).HasForeignKey(d => d.BoardId).OnDelete(DeleteBehavior.Restrict);
            modelBuilder.Entity<Deal>().HasOne(d => d.MovedFrom).WithMany(b => b.MovedDeals).HasForeignKey(d => d.MovedFromId).OnDelete(DeleteBehavior.Restrict);
            modelBuilder.Entity<User>().HasOne(u => u.Parent).WithMany(u => u.Users).HasForeignKey(u => u.ParentId);
            modelBuilder.Entity<Role>().HasOne(r => r.User).WithMany(u => u.Roles).HasForeignKey(r => r.UserId);
            modelBuilder.Entity<User>().HasOne(u => u.Role).WithMany(r => r.Users).HasForeignKey(u => u.RoleId);
            modelBuilder.Entity<UserSetting>().HasOne(s => s.User).WithOne(u => u.Setting).HasForeignKey<UserSetting>(s => s.UserId);
            modelBuilder.Entity<EmailSignature>().HasOne(s => s.Email).WithOne(e => e.EmailSignature).HasForeignKey<EmailSignature>(s => s.EmailId);
        }
    }
}
