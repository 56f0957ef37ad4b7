using System;using System.Text;internal abstract class BackgroundJob{protected TaskState state;internal TaskState GetState(){return state;}internal abstract void Run();protected BackgroundJob(){}}
