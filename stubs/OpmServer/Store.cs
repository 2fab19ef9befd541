// Stand-in for the OPM server (see Program.cs): the in-memory data it works on, loaded at start
// from a JSON seed file.
using OpmDataObjects.SharedObjects;

namespace OpmServer;

/// <summary>
/// Holds the server's data as plain records in lists on Store, which looks them up by id or serial
/// with List.Find, so an id with no record gives null. KeyOrNew instead appends a new key that
/// carries only the serial. OptionsOf returns the options whose ids are listed, ordered by Nr. The
/// To methods map records to the shared objects, filling user and family names through those
/// lookups and leaving a name null when no record matches.
/// </summary>
public class UserRecord
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Password { get; set; }
    public int? GroupId { get; set; }
    public bool IsCustomer { get; set; }
    public bool IsSystem { get; set; }
    /// <summary>Serial of the key the user logs in with.</summary>
    public string Key { get; set; }
}

public class McFamilyRecord { public int Id { get; set; } public string Name { get; set; } }

public class KeyTypeRecord
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int McFamilyId { get; set; }
    public bool HasExpDate { get; set; }
    public bool HasExpCounter { get; set; }
    public bool HasPredefinedOptions { get; set; }
    /// <summary>Ids of the predefined options.</summary>
    public List<int> Options { get; set; } = new();
}

public class OptionRecord
{
    public int Id { get; set; }
    /// <summary>Bit number on the key: Nr n is bit (n-1)%24 of slot 2+(n-1)/24.</summary>
    public int Nr { get; set; }
    public string Name { get; set; }
    public int McFamilyId { get; set; }
    public bool Visible { get; set; } = true;
    public bool Default { get; set; }
}

public class OptionSetRecord
{
    public string Id { get; set; }
    public string Order { get; set; }
    public string Pos { get; set; }
    /// <summary>The customer.</summary>
    public int? UserId { get; set; }
    public int McTypeId { get; set; }
    public int KeyTypeId { get; set; }
    public int McFamilyId { get; set; }
    public DateTime? ExpireDate { get; set; }
    public int ExpireCounter { get; set; }
    public string Comment { get; set; }
    /// <summary>Serial of the key the set was added to; null while the set is free.</summary>
    public string WibuKey { get; set; }
    public List<int> Options { get; set; } = new();
}

public class KeyRecord
{
    public string Serial { get; set; }
    public int? KeyTypeId { get; set; }
    /// <summary>The customer.</summary>
    public int? UserId { get; set; }
    public string McSerial { get; set; }
    public int? GroupLevel { get; set; }
    /// <summary>User code of slot 1 as the key last reported it.</summary>
    public int? HeaderCode { get; set; }
    /// <summary>The context text the key last reported.</summary>
    public string RemoteContext { get; set; }
    public DateTime? ExpireDate { get; set; }
    public int? ExpireCounter { get; set; }
    public List<int> Options { get; set; } = new();
}

public class Store
{
    public string ApiKey { get; set; }
    public List<UserGroup> Groups { get; set; } = new();
    public List<UserRecord> Users { get; set; } = new();
    public List<McFamilyRecord> McFamilies { get; set; } = new();
    public List<McType> McTypes { get; set; } = new();
    public List<KeyTypeRecord> KeyTypes { get; set; } = new();
    public List<OptionRecord> Options { get; set; } = new();
    public List<OptionSetRecord> OptionSets { get; set; } = new();
    public List<KeyRecord> Keys { get; set; } = new();
    public List<LogCategory> LogCategories { get; set; } = new();
    public List<LogEntry> Logs { get; set; } = new();

    public UserRecord User(int? id) => Users.Find(u => u.Id == id);
    public UserGroup Group(int id) => Groups.Find(g => g.Id == id);
    public McFamilyRecord Family(int? id) => McFamilies.Find(f => f.Id == id);
    public McType McType(int id) => McTypes.Find(t => t.Id == id);
    public KeyTypeRecord KeyType(int? id) => KeyTypes.Find(t => t.Id == id);
    public OptionSetRecord OptionSet(string id) => OptionSets.Find(s => s.Id == id);
    public KeyRecord Key(string serial) => Keys.Find(k => k.Serial == serial);

    public KeyRecord KeyOrNew(string serial)
    {
        var key = Key(serial);
        if (key == null) Keys.Add(key = new KeyRecord { Serial = serial });
        return key;
    }

    public IEnumerable<OptionRecord> OptionsOf(IEnumerable<int> ids)
        => Options.Where(o => ids.Contains(o.Id)).OrderBy(o => o.Nr);

    public OptionSet ToOptionSet(OptionSetRecord set) => new OptionSet
    {
        FldOpsId = set.Id,
        FldWbxId = set.WibuKey,
        FldUsrName = User(set.UserId)?.Name,
        FldOpsExpireDate = set.ExpireDate,
        FldOpsExpireCounter = set.ExpireCounter,
        KeyType = KeyType(set.KeyTypeId) is { } keyType ? ToKeyType(keyType) : null
    };

    public KeyType ToKeyType(KeyTypeRecord keyType) => new KeyType
    {
        FldKetId = keyType.Id,
        FldKetName = keyType.Name,
        FldKetHasExpDate = keyType.HasExpDate,
        FldKetHasExpCounter = keyType.HasExpCounter,
        FldKetHasPredefinedOptions = keyType.HasPredefinedOptions,
        McFamily = new McFamily { FldMcfId = keyType.McFamilyId, FldMcfName = Family(keyType.McFamilyId)?.Name }
    };

    public static Option ToOption(OptionRecord option)
        => new Option { Id = option.Id, Nr = option.Nr, Name = option.Name, Visible = option.Visible, Default = option.Default };
}
