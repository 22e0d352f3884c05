// Namespaces the scripts import that hold none of the game's types.
namespace CatCore { }
namespace CatQuestCE { }
namespace CatQuest.Events { }
namespace CatQuest.Characters { }
namespace CatQuest.Gameplay { }
namespace Database { }
namespace ScriptableObjects { }
namespace UI { }
