/*
 * Starts the whole app in memory through WebApplicationFactory and checks that the site root
 * returns the Home view wrapped in the shared layout.
 */
using Xunit;

namespace BRADEMEX.Tests
{
    public class ProgramTests
    {
        [Fact]
        public async System.Threading.Tasks.Task HomeViewIsRenderedInTheSharedLayout()
        {
            using var factory = new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactory<Program>();
            string html = await factory.CreateClient().GetStringAsync("/");
            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("<body><h1>Home</h1>", html);
        }
    }
}
