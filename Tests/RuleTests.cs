using BLL;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules of the first commit that need no database.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void TeacherLoginMustBeAValidIdNumber()
        {
            Assert.True(ValidateID.ValidateVer2ID("11010519491231002X"));
            Assert.True(ValidateID.ValidateVer2ID("11010519491231002x"));
            Assert.False(ValidateID.ValidateVer2ID("110105194912310021"), "wrong check digit");
            Assert.False(ValidateID.ValidateVer2ID("110105194902300028"), "no 30 February");
            Assert.False(ValidateID.ValidateVer2ID("99010519491231002X"), "no such province");
            Assert.False(ValidateID.ValidateVer2ID("1101051949123100"), "too short");
        }
    }
}
