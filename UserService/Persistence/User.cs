/*
 * Row shape for the Users table; Dapper fills these properties from columns of the same name when
 * reading query results.
 */
namespace UserService.Persistence;

public class User
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string Email { get; set; } = null!;

    public string? Description { get; set; }

    public int InTotalWorkspaces { get; set; }

    public DateTime? LastLogin { get; set; }

    public DateTime RegistrationDate { get; set; }

	public DateTime? UpdatedAt { get; set; }
}
