using System;using System.Text;internal abstract class BackgroundJob{protected TaskState state;internal abstract void Run();protected BackgroundJob(){}}
