/*
 * Tests how residents and visitors come off the terminals and out of the database, including while
 * a terminal is offline or after a validity date has passed. Push stores and pushes residents
 * through PullUser. Visitor stores a visitor and returns the stored row, so its database id and
 * guid can be used. Tests that set Face8 offline and call ThirdTerminal later call
 * Residents.Online, which recreates the terminal rows and lets the pending removal finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logical;
using Model.db;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class RemoveUserTests
    {
        private readonly ProgramFixture fx;

        public RemoveUserTests(ProgramFixture fx) => this.fx = fx;

        private static void Push(params UserMessage[] users) => UserMessageLogical.PullUser(users.ToList());

        /// <summary>
        /// The row is read back by guid, since the visitor's database id exists only after storing.
        /// </summary>
        private static UserMessage Visitor(string date)
        {
            var visitor = Residents.Resident(0, date: date);
            visitor.VisiterGuid = Guid.NewGuid().ToString("N");
            UserMessageLogical.PullVisiter(visitor);
            return UserMessageLogical.GetUsers(visitor.VisiterGuid, "1").Single();
        }

        [Fact]
        public void DeleteUserRemovesResidentFromTerminalsAndDatabase()
        {
            Residents.Online(fx);
            Push(Residents.Resident(7601));
            UserMessageLogical.DeleteUser(new List<UserMessage> { Residents.Row(7601) });

            Assert.Null(Residents.Person(Residents.Face3, "7601"));
            Assert.Null(Residents.Face8Person("7601"));
            Assert.Null(Residents.Row(7601));
            // Removal also clears the resident's sync rows on Face3.
            Assert.Empty(Residents.Syncs(Residents.Face3, "7601"));
        }

        [Fact]
        public void DeleteUserKeepsRowPendingWhileFace8IsOfflineAndCheckDeleteUserFinishesIt()
        {
            Residents.Online(fx);
            Push(Residents.Resident(7602));
            // With Face8 offline and Unit2 joined to unit 1, one of unit 1's terminals cannot be
            // reached.
            Db.Exec("update EquipmentMessage set OnlineStatus='0' where IPAddress='" + Residents.Face8 + "'");
            Residents.ThirdTerminal();
            UserMessageLogical.DeleteUser(new List<UserMessage> { Residents.Row(7602) });

            // Face3 is cleared at once. The row stays with State 1, appears among users to delete
            // and is left out of unit 1's resident list.
            Assert.Null(Residents.Person(Residents.Face3, "7602"));
            Assert.Equal(1, Residents.Row(7602).State);
            Assert.Contains(UserMessageLogical.GetDeleteUsers(), u => u.UserId == 7602);
            Assert.DoesNotContain(UserMessageLogical.GetUsers(1001, 1), u => u.UserId == 7602);
            // The check returns true but leaves the row pending while Face8 is still offline.
            Assert.True(UserMessageLogical.CheckDeleteUser());
            Assert.Equal(1, Residents.Row(7602).State);

            // Online recreates the terminal rows, bringing Face8 back and Unit2 back to unit 2, so
            // this check removes the resident from Face8 and deletes the row.
            Residents.Online(fx);
            Assert.True(UserMessageLogical.CheckDeleteUser());
            Assert.Null(Residents.Face8Person("7602"));
            Assert.Null(Residents.Row(7602));
        }

        [Fact]
        public void DeleteLocalUserRemovesVisitorByGuid()
        {
            Residents.Online(fx);
            var visitor = Visitor("2030-01-01 00:00:00");
            Db.Exec("update EquipmentMessage set OnlineStatus='0' where IPAddress='" + Residents.Face8 + "'");
            Residents.ThirdTerminal();
            // While Face8 is offline the visitor's row is kept; the second call, after Online,
            // removes it from both kinds and from the database.
            UserMessageLogical.DeleteLocalUser(visitor.Id);
            Assert.NotNull(UserMessageLogical.GetUser(visitor.Id));

            Residents.Online(fx);
            UserMessageLogical.DeleteLocalUser(visitor.Id);

            Assert.Null(Residents.Person(Residents.Face3, visitor.VisiterGuid));
            Assert.Null(Residents.Face8Person(visitor.VisiterGuid));
            Assert.Null(UserMessageLogical.GetUser(visitor.Id));
        }

        [Fact]
        public void DeletePassTimeUserRemovesExpiredFromTerminalsAndExpiredVisitorRows()
        {
            Residents.Online(fx);
            // Deletes every stored resident already expired before today, so the sweep below acts
            // only on this test's rows.
            Db.Exec("delete from UserMessage where ActiveDate<'" + DateTime.Now.ToString("yyyy-MM-dd") + "'");
            Push(Residents.Resident(7611, date: "2020-01-01 00:00:00"), Residents.Resident(7612));
            var visitor = Visitor("2020-01-01 00:00:00");
            // 7611 leaves the terminals and its sync rows go, but its row stays. The expired
            // visitor's row is deleted, and 7612, valid to 2030, stays on Face3.
            UserMessageLogical.DeletePassTimeUser();

            Assert.Null(Residents.Person(Residents.Face3, "7611"));
            Assert.Null(Residents.Face8Person("7611"));
            Assert.Null(Residents.Face8Person(visitor.VisiterGuid));
            Assert.Empty(Residents.Syncs(Residents.Face3, "7611"));
            Assert.NotNull(Residents.Row(7611));
            Assert.Null(UserMessageLogical.GetUser(visitor.Id));
            Assert.NotNull(Residents.Person(Residents.Face3, "7612"));
            Db.Exec("delete from UserMessage where UserId=7611");
        }

        [Fact]
        public void CheckUserActiveDateDropsSyncRecordsOfExpiredResidentsOnly()
        {
            Residents.Online(fx);
            Push(Residents.Resident(7621, date: "2020-01-01 00:00:00"), Residents.Resident(7622));
            // Only sync records change: 7621's go and 7622's remain.
            UserMessageLogical.CheckUserActiveDate();

            Assert.Empty(Residents.Syncs(Residents.Face3, "7621"));
            Assert.NotEmpty(Residents.Syncs(Residents.Face3, "7622"));
            // Removes the expired resident this test stored.
            Db.Exec("delete from UserMessage where UserId=7621");
        }
    }
}
