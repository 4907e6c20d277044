// Stand-in for ServerSync: main.cs names its namespace and calls nothing in it.
namespace ServerSync{public class ConfigSync{}}
