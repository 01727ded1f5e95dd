namespace PelveTix.PIM.Core.Data.TestableData;

// SKELETON
public class TestableDataHandler
{
}
