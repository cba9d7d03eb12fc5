/*
 * Auftrag and Position form a small model, with Position owned by Auftrag through the Owner
 * attribute. Rights hands out one fixed RightsSet for every user and resolves type names within
 * the namespace of Auftrag. CreateService wraps that provider in a SecurityServerService. The
 * first test asks the service directly about data, field and value rights. The second runs the
 * same rights through a SecurityCommitGuard for user "SB", checking new items and field changes
 * one by one.
 */
using Evvovio.Data;
using Evvovio.Metadata.Attributes;
using Evvovio.Security.Model;

namespace Evvovio.Security.Tests;

public class Auftrag
{
    public int Id { get; set; }

    public string Status { get; set; }

    public decimal Betrag { get; set; }

    public List<Position> Positionen { get; } = new();
}

public class Position
{
    public int Id { get; set; }

    /// <summary>
    /// The Owner attribute makes a new Position count as a change to its Auftrag.
    /// </summary>
    [Owner]
    public Auftrag Auftrag { get; set; }
}

public class SecurityServiceTests
{
    private sealed class Rights(RightsSet rights) : IRightsProvider, ITypeResolver, IOrganizationalUnitResolver
    {
        /// <summary>
        /// The add and remove accessors are empty, so RightsChanged never reaches a handler.
        /// </summary>
        public event EventHandler<RightsChangedEventArgs> RightsChanged { add { } remove { } }

        public bool ProvidesReadRights => true;

        public void Invalidate()
        {
        }

        public void Invalidate(object userId)
        {
        }

        /// <summary>
        /// Every user id gets the same RightsSet.
        /// </summary>
        public RightsSet GetRights(object userId) => rights;

        /// <summary>
        /// A type name such as "Auftrag" is looked up in the namespace of Auftrag inside its
        /// assembly. Assembly.GetType returns null for a name it does not find.
        /// </summary>
        public Type ResolveType(string typeName) => typeof(Auftrag).Assembly.GetType($"{typeof(Auftrag).Namespace}.{typeName}");

        public Type ResolveType(object item) => item.GetType();

        /// <summary>
        /// No item belongs to an organizational unit.
        /// </summary>
        public object GetOrganizationalUnitId(object item) => null;
    }

    // Orders may be read, created and changed unless done; deleting is denied for all but allowed
    // for the user; the amount may not be changed and no order may be cancelled.
    private static SecurityServerService CreateService()
    {
        var rights = new RightsSet();
        rights.DataRights.Add(new DataRight { Type = "Auftrag", Action = DataAction.Read | DataAction.Create | DataAction.Write, AssignedTo = Assignee.Global });
        // The condition is a lambda in a string, evaluated against the checked item. The Write
        // deny only applies to orders whose Status is "erledigt".
        rights.DataRights.Add(new DataRight { Type = "Auftrag", Action = DataAction.Write, State = RightState.Deny, AssignedTo = Assignee.Global, Condition = "x => x.Status == \"erledigt\"" });
        rights.DataRights.Add(new DataRight { Type = "Auftrag", Action = DataAction.Delete, State = RightState.Deny, AssignedTo = Assignee.Global });
        // This allow for the user is set against the global Delete deny on the line above.
        rights.DataRights.Add(new DataRight { Type = "Auftrag", Action = DataAction.Delete, AssignedTo = Assignee.User });
        rights.FieldRights.Add(new FieldRight { Type = "Auftrag", FieldName = "Betrag", Action = FieldAction.Write, State = RightState.Deny, AssignedTo = Assignee.Global });
        // The value deny forbids only "storniert" for Status; other values stay allowed.
        rights.FieldValueRights.Add(new FieldValueRight { Type = "Auftrag", FieldName = "Status", Values = { "storniert" }, State = RightState.Deny, AssignedTo = Assignee.Global });
        var provider = new Rights(rights);
        // The one Rights instance fills all three constructor parameters.
        return new SecurityServerService(provider, provider, provider);
    }

    [Fact]
    public void DataFieldAndValueRights_FollowStatesAssigneesAndConditions()
    {
        var service = CreateService();
        var offen = new Auftrag { Id = 1, Status = "offen" };
        var erledigt = new Auftrag { Id = 2, Status = "erledigt" };

        // Granted as Write, checked as Update; the deny applies where its script holds.
        Assert.True(service.HasDataRight(offen, DataAction.Update, "SB"));
        // The Write grant covers Update for "offen", but the conditional deny removes it for
        // "erledigt".
        Assert.False(service.HasDataRight(erledigt, DataAction.Update, "SB"));
        Assert.True(service.HasDataRight(erledigt, DataAction.Read, "SB"));
        // The user's allow outranks the global deny.
        Assert.True(service.HasDataRight(offen, DataAction.Delete, "SB"));
        // Export is never granted, so it is denied.
        Assert.False(service.HasDataRight(offen, DataAction.Export, "SB"));

        // The field deny on writing Betrag also denies Update of that field.
        Assert.False(service.HasFieldRight(offen, FieldAction.Update, "Betrag", "SB"));
        Assert.True(service.HasFieldRight(offen, FieldAction.Update, "Status", "SB"));
        // A done order may still be read, and so may its fields.
        Assert.True(service.HasFieldRight(erledigt, FieldAction.Read, "Betrag", "SB"));
        Assert.False(service.IsFieldValueAllowed(offen, "Status", "storniert", "SB"));
        Assert.True(service.IsFieldValueAllowed(offen, "Status", "erledigt", "SB"));
    }

    [Fact]
    public void CommitGuard_AllowsAndRefusesTheChangesOfACommit()
    {
        // The user must be set before any Check call.
        var guard = new SecurityCommitGuard(CreateService(), null);
        guard.SetUser("SB");
        var offen = new Auftrag { Id = 1, Status = "offen" };
        var erledigt = new Auftrag { Id = 2, Status = "erledigt" };

        guard.CheckNewItem(new Auftrag());
        guard.CheckFieldModification(offen, nameof(Auftrag.Status), "erledigt");
        // Adding a Position to an open order passes, because the order itself may still be
        // written.
        guard.CheckNewItem(new Position { Auftrag = offen });
        // A position of a new order is checked with the order, not as an addition.
        guard.CheckNewItem(new Position { Auftrag = new Auftrag { Status = "erledigt" } });

        // The value deny rules out "storniert", and the field deny rules out changing Betrag.
        Assert.Throws<DataSecurityException>(() => guard.CheckFieldModification(offen, nameof(Auftrag.Status), "storniert"));
        Assert.Throws<DataSecurityException>(() => guard.CheckFieldModification(offen, nameof(Auftrag.Betrag), 5m));
        // A done order may not be written, so none of its fields may change either.
        Assert.Throws<DataSecurityException>(() => guard.CheckFieldModification(erledigt, nameof(Auftrag.Status), "offen"));
        // A new Position whose owner is already done is refused like a write to that owner.
        Assert.Throws<DataSecurityException>(() => guard.CheckNewItem(new Position { Auftrag = erledigt }));
        // A position without an order needs the right to create positions, which nobody has.
        Assert.Throws<DataSecurityException>(() => guard.CheckNewItem(new Position()));
    }
}
